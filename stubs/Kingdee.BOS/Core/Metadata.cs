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

        /// <summary>the id of the form that the description was loaded for</summary>
        public string FormId { get; set; }

        public Kingdee.BOS.Core.Metadata.FormElement.Form GetForm()
        {
            return new Kingdee.BOS.Core.Metadata.FormElement.Form { Id = FormId };
        }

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

        public List<Field> Fields { get; }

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
    }

    /// <summary>a field that references base data: DynamicProperty holds the object, RefIDDynamicProperty its key (the column)</summary>
    public class BaseDataField : Field
    {
        public BaseDataField(string key, DynamicProperty dynamicProperty, DynamicProperty refIDDynamicProperty) : base(key, dynamicProperty)
        {
            RefIDDynamicProperty = refIDDynamicProperty;
        }

        public DynamicProperty RefIDDynamicProperty { get; }
    }
}
