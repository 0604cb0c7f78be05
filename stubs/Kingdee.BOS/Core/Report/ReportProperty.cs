// Stand-in for the Kingdee BOS platform: the properties of a report service.
using Kingdee.BOS.Core.Enums;

namespace Kingdee.BOS.Core.Report
{
    public class ReportProperty
    {
        public BOSEnums.Enu_TempTableType TempTableType { get; set; }
    }
}
