// Stand-in for the Kingdee BOS platform: how a report keeps its temporary table, and the columns of a list.
namespace Kingdee.BOS.Core.Report
{
    public class ReportProperty
    {
        public Kingdee.BOS.Core.Enums.BOSEnums.Enu_TempTableType TempTableType { get; set; }

        public bool SimpleAllCols { get; set; }
    }
}

namespace Kingdee.BOS.Core.CommonFilter
{
    /// <summary>a column that the user picked for a list</summary>
    public class ColumnField
    {
        public string Key { get; set; }

        /// <summary>the field's key without the referenced property (FCustId of FCustId.FName)</summary>
        public string RealKey { get; set; }

        public LocaleValue Caption { get; set; }

        public SqlStorageType ColType { get; set; }
    }
}
