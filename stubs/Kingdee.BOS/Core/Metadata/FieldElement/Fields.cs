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
}
