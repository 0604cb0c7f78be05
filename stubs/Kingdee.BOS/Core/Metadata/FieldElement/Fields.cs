// Stand-in for the Kingdee BOS platform: the kinds of field that the plug-ins tell apart.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.StatusElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.StatusElement
{
    public class StatusItem
    {
        public string StatusValue { get; set; }

        public string StatusName { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    /// <summary>a status (document status, forbid status) with its values and their names</summary>
    public class BillStatusField : Field
    {
        public BillStatusField(string key, DynamicProperty dynamicProperty) : base(key, dynamicProperty)
        {
            StatusItems = new List<StatusItem>();
        }

        public List<StatusItem> StatusItems { get; }
    }

    /// <summary>a text in each language, stored in the entity's table_L by FLOCALEID</summary>
    public class MultiLangTextField : Field
    {
        public MultiLangTextField(string key, DynamicProperty dynamicProperty) : base(key, dynamicProperty)
        {
        }
    }

    /// <summary>a reference to a record of another form</summary>
    public class BaseDataField : Field
    {
        public BaseDataField(string key, DynamicProperty dynamicProperty) : base(key, dynamicProperty)
        {
        }

        public LookUpObject LookUpObject { get; set; }

        /// <summary>the property that holds the referenced object's key (the column); the field's own property holds the object</summary>
        public DynamicProperty RefIDDynamicProperty { get; set; }

        /// <summary>the referenced form's name field</summary>
        public Field NameProperty { get; set; }
    }

    /// <summary>the form and table that a base data field refers to</summary>
    public class LookUpObject
    {
        public string FormId { get; set; }

        public string TableName { get; set; }
    }
}
