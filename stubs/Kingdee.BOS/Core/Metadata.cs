// Stand-in for the Kingdee BOS platform: the description of a form: its entities (head and entries) and fields.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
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

    public class EntityTable
    {
        public EntityTable(Entity entity)
        {
            Entity = entity;
        }

        public Entity Entity { get; }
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

        /// <summary>the form element: the form's id, kind and key fields</summary>
        public Kingdee.BOS.Core.Metadata.FormElement.Form Form { get; set; }

        /// <summary>the head's table</summary>
        public EntityTable RootTable
        {
            get { return new EntityTable(Entrys[0]); }
        }

        public Kingdee.BOS.Core.Metadata.FormElement.Form GetForm()
        {
            return Form;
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

        public string TableName
        {
            get { return DynamicObjectType.TableName; }
        }

        public List<Field> Fields { get; }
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

        public string PropertyName
        {
            get { return DynamicProperty.Name; }
        }

        /// <summary>the field's column</summary>
        public string FieldName
        {
            get { return DynamicProperty.ColumnName; }
        }
    }
}
