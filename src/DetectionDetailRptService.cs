/*
 * Routes a detection-detail report to one of four SQL statistics reports, chosen by the FRptId
 * entry of the OpenParameter dictionary in the filter's custom parameters.
 * BuilderReportSqlAndTempTable calls the chosen report's static GetReportData, which fills the
 * temp table with rows for the FTaskID task. GetReportHeaders returns the matching column set, so
 * both methods must agree on the id for the columns to match the data.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn
{
    /// <summary>
    /// 检测结果明细报表
    /// </summary>
    [System.ComponentModel.Description("检测结果明细报表")]
    public class DetectionDetailRpt : SysReportBaseService
    {
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            // The OpenParameter entry must be present and hold FTaskID and FRptId; a missing entry
            // leaves paraDict null and the indexing below throws.
            Dictionary<string,object> paraDict = (from fieldItem in (Dictionary<string, object>) filter.CustomParams where fieldItem.Key == "OpenParameter" select (Dictionary<string, object>) fieldItem.Value).FirstOrDefault();
            int taskId=int.Parse(paraDict["FTaskID"].ToString());
            string rptId = paraDict["FRptId"].ToString();
            switch (rptId)
            {
                case "MC_AvgCPUTimeRpt":
                    // KSQL_SEQ is passed by ref because the called method fills its ordering
                    // placeholder and writes the result back into this report's field.
                    SqlAvgCPUTimeReport.GetReportData(this.Context, taskId, tableName, ref KSQL_SEQ);
                    break;
                case "MC_SQLTotalCPUTimeRpt":
                    SqlTotalCPUTimeReport.GetReportData(this.Context, taskId, tableName, ref KSQL_SEQ);
                    break;
                case "MC_AvgIOStats":
                    SqlIOStatsReport.GetReportData(this.Context, taskId, tableName, ref KSQL_SEQ);
                    break;
                case "MC_SQLTotalStatusRpt":
                    SqlTotalIOStatsReport.GetReportData(this.Context, taskId, tableName, ref KSQL_SEQ);
                    break;
                // An unknown id builds no data, but the base call below still runs on the temp
                // table name.
                default:
                    break;
            }
          
            base.BuilderReportSqlAndTempTable(filter, tableName);
        }

        public override ReportHeader GetReportHeaders(IRptParams filter)
        {
            Dictionary<string, object> paraDict = (from fieldItem in (Dictionary<string, object>)filter.CustomParams where fieldItem.Key == "OpenParameter" select (Dictionary<string, object>)fieldItem.Value).FirstOrDefault();
            string rptId = paraDict["FRptId"].ToString();
            switch (rptId)
            {
                case "MC_AvgCPUTimeRpt":
                    return SqlAvgCPUTimeReport.CreateReportHeaders(filter);
                case "MC_SQLTotalCPUTimeRpt":
                    // The total-CPU report inherits these headers, so both CPU ids share one
                    // column set; the two IO ids below do the same.
                    return SqlAvgCPUTimeReport.CreateReportHeaders(filter);
                case "MC_AvgIOStats":
                    return SqlIOStatsReport.CreateReportHeaders(filter);
                case "MC_SQLTotalStatusRpt":
                    return SqlIOStatsReport.CreateReportHeaders(filter);
            }
            // Unknown ids get an empty header.
            return new ReportHeader();
        }

       
    }
}
