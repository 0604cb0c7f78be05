// Stand-in for the Kingdee BOS platform: the description of a form: its entities (head and entries) and fields.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata
{
    /// <summary>a metadata object of the platform, as the serializers see it</summary>
    public abstract class AbstractBusinessMetadata
    {
    }

    public class FormMetadata : AbstractBusinessMetadata
    {
        public FormMetadata(BusinessInfo businessInfo)
        {
            BusinessInfo = businessInfo;
        }

        public BusinessInfo BusinessInfo { get; }

        /// <summary>the extension package that holds the form, and its developer</summary>
        public string PackageId { get; set; }

        public ISV ISV { get; set; }
    }

    /// <summary>a developer (independent software vendor)</summary>
    public class ISV
    {
        public string Name { get; set; }
    }

    /// <summary>a plug-in registered on a form</summary>
    public class PlugIn
    {
        public string Id { get; set; }

        public string ClassName { get; set; }

        public int PlugInType { get; set; }

        public int OrderId { get; set; }

        public bool IsEnabled { get; set; }
    }


    public class BusinessInfo
    {
        public BusinessInfo(List<Entity> entrys, string billNoFieldKey, Form form = null)
        {
            Entrys = entrys;
            BillNoFieldKey = billNoFieldKey;
            Elements = new List<object>();
            Form = form ?? new Form();
        }

        /// <summary>the form elements beside the entities (a warn object's WarnForm)</summary>
        public List<object> Elements { get; }

        /// <summary>the head entity first, then the entries</summary>
        public List<Entity> Entrys { get; }

        public string BillNoFieldKey { get; }

        public Entity GetEntity(string key)
        {
            return Entrys.FirstOrDefault(e => string.Equals(e.Key, key, System.StringComparison.OrdinalIgnoreCase));
        }

        public Entity GetEntryEntity(string key)
        {
            return GetEntity(key);
        }

        public Field GetField(string key)
        {
            return Entrys.SelectMany(e => e.Fields).FirstOrDefault(f => string.Equals(f.Key, key, System.StringComparison.OrdinalIgnoreCase));
        }

        public List<Field> GetFieldList()
        {
            return Entrys.SelectMany(e => e.Fields).ToList();
        }

        public Field GetBillNoField()
        {
            return BillNoFieldKey == null ? null : GetField(BillNoFieldKey);
        }

        public DynamicObjectType GetDynamicObjectType()
        {
            return Entrys[0].DynamicObjectType;
        }

        /// <summary>the form's keys and key fields, from its description</summary>
        public Form Form { get; set; }

        public string BillStatusFieldKey { get; set; }

        public Form GetForm()
        {
            return Form;
        }

        public BillStatusField GetBillStatusField()
        {
            return BillStatusFieldKey == null ? null : GetField(BillStatusFieldKey) as BillStatusField;
        }

        /// <summary>the head's table</summary>
        public EntityTable RootTable
        {
            get { return new EntityTable(Entrys[0]); }
        }

        public QueryInfo GetQueryInfo()
        {
            return new QueryInfo(this);
        }
    }
}

namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class Entity
    {
        public Entity(string key, DynamicObjectType dynamicObjectType)
        {
            Key = key;
            DynamicObjectType = dynamicObjectType;
            Fields = new List<Field>();
        }

        public string Key { get; }

        public DynamicObjectType DynamicObjectType { get; }

        public List<Field> Fields { get; }

        public LocaleValue Name { get; set; }

        /// <summary>the entity's place in the form, the head being 0</summary>
        public int Seq { get; set; }

        /// <summary>for an entry, the name of its collection property on the head</summary>
        public string EntryName { get; set; }

        public string TableName
        {
            get { return DynamicObjectType.TableName; }
        }

        public string EntryPkFieldName
        {
            get { return DynamicObjectType.PrimaryKey.ColumnName; }
        }

        /// <summary>for an entry, its collection property on the entity it belongs to</summary>
        public DynamicProperty DynamicProperty { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class Field
    {
        public Field(string key, DynamicProperty dynamicProperty)
        {
            Key = key;
            DynamicProperty = dynamicProperty;
        }

        public string Key { get; }

        public DynamicProperty DynamicProperty { get; }

        /// <summary>the entity that the field belongs to</summary>
        public Kingdee.BOS.Core.Metadata.EntityElement.Entity Entity { get; set; }

        public string EntityKey
        {
            get { return Entity.Key; }
        }

        public string PropertyName
        {
            get { return DynamicProperty.Name; }
        }

        /// <summary>the column; a multilingual field's column is in the entity's table_L</summary>
        public string FieldName { get; set; }

        /// <summary>the caption</summary>
        public LocaleValue Name { get; set; }

        public SqlStorageType FieldType { get; set; }

        /// <summary>the field's place in its entity's list</summary>
        public int ListTabIndex { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    /// <summary>the form of a warn object (model type 1300)</summary>
    public class WarnForm
    {
        public string Id { get; set; }

        public LocaleValue Name { get; set; }

        public string DataSourceId { get; set; }

        public string SubsysId { get; set; }

        public string ConditionForm { get; set; }

        public int ModeTypeSubId { get; set; }

        public List<Kingdee.BOS.Core.Metadata.PlugIn> WarnMsgPlugins { get; set; }

        public List<Kingdee.BOS.Core.Metadata.PlugIn> WarnAppPlugins { get; set; }

        public List<Kingdee.BOS.Core.Metadata.PlugIn> WarnSolutionEditPlugins { get; set; }
    }
}
