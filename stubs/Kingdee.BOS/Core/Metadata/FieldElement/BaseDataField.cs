// Stand-in for the Kingdee BOS platform: a field that refers to a base data object, and a field with a list of values.
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    /// <summary>a reference to a record of another form</summary>
    public class BaseDataField : Field, ILookUpField
    {
        public BaseDataField(string key, DynamicProperty dynamicProperty) : base(key, dynamicProperty)
        {
        }

        public LookUpObject LookUpObject { get; set; }

        /// <summary>the property that holds the referenced object's key (the column); the field's own property holds the object</summary>
        public DynamicProperty RefIDDynamicProperty { get; set; }

        /// <summary>the referenced form's name field</summary>
        public Field NameProperty { get; set; }

        /// <summary>whether base data of the strategy is kept apart by organization: shared (1) or allocated (2)</summary>
        public static bool CheckOrgSeprStrategyType(int strategyType)
        {
            return strategyType == 1 || strategyType == 2;
        }

        /// <summary>the property of the referenced object that is shown</summary>
        public string SrcDisplayFieldName { get; set; }

        /// <summary>the form of the referenced objects</summary>
        public string RefFormId { get; set; }

        public object GetRefPropertyValue(DynamicObject refObject, string propertyName)
        {
            return refObject == null ? null : refObject[propertyName];
        }
    }

    /// <summary>the base data form that a field refers to, and its table</summary>
    public class LookUpObject
    {
        public string FormId { get; set; }

        public string TableName { get; set; }

        public int StrategyType { get; set; }

        public string OrgFieldName { get; set; }

        public string MasterIdFieldName { get; set; }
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
