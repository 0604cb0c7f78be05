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
    public class FormMetadata
    {
        public FormMetadata(BusinessInfo businessInfo)
        {
            BusinessInfo = businessInfo;
        }

        public BusinessInfo BusinessInfo { get; }
    }

    public class BusinessInfo
    {
        public BusinessInfo(List<Entity> entrys, string billNoFieldKey)
        {
            Entrys = entrys;
            BillNoFieldKey = billNoFieldKey;
        }

        /// <summary>the head entity first, then the entries</summary>
        public List<Entity> Entrys { get; }

        public string BillNoFieldKey { get; }

        public Field GetField(string key)
        {
            return Entrys.SelectMany(e => e.Fields).FirstOrDefault(f => string.Equals(f.Key, key, System.StringComparison.OrdinalIgnoreCase));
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

        public string TableName
        {
            get { return DynamicObjectType.TableName; }
        }

        public string EntryPkFieldName
        {
            get { return DynamicObjectType.PrimaryKey.ColumnName; }
        }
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

        /// <summary>the column; a multilingual field's column is in the entity's table_L</summary>
        public string FieldName { get; set; }

        /// <summary>the caption</summary>
        public LocaleValue Name { get; set; }

        public SqlStorageType FieldType { get; set; }

        public Entity Entity { get; set; }
    }
}
