// Stand-in for the Kingdee BOS platform: a field that refers to a base data object, and a field with a list of values.
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    /// <summary>a reference to a record of another form</summary>
    public class BaseDataField : Field
    {
        public BaseDataField(string key, DynamicProperty dynamicProperty) : base(key, dynamicProperty)
        {
        }

        public LookUpObject LookUpObject { get; set; }

        /// <summary>the referenced form's name field</summary>
        public Field NameProperty { get; set; }

        /// <summary>the property of the referenced object that is shown</summary>
        public string SrcDisplayFieldName { get; set; }

        /// <summary>the form of the referenced objects</summary>
        public string RefFormId { get; set; }

        public object GetRefPropertyValue(DynamicObject refObject, string propertyName)
        {
            return refObject == null ? null : refObject[propertyName];
        }
    }

    public class ComboField : Field
    {
        public ComboField(string key, DynamicProperty dynamicProperty) : base(key, dynamicProperty)
        {
            Items = new Dictionary<int, string>();
        }

        /// <summary>the name of each value</summary>
        public Dictionary<int, string> Items { get; }

        public string GetEnumItemName(int value)
        {
            string name;
            return Items.TryGetValue(value, out name) ? name : value.ToString();
        }
    }
}
