/*
 * Produces the same IO report and headers as its base, but reads from T_BAS_SQLIOSTATUS.
 */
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
    /// 数据中心sql语句总IO读取数靠前排名
    /// </summary>
    [System.ComponentModel.Description("数据中心sql语句总IO读取数靠前排名")]
    public class SqlTotalIOStatsReport : SqlIOStatsReport
    {
        protected const string DataTableName2 = "T_BAS_SQLIOSTATUS";

        /// <summary>
        /// Only the source table differs from the inherited instance path.
        /// </summary>
        public override void BuilderReportSql(int taskId, string tableName)
        {
            GetReportData(this.Context, taskId, tableName,DataTableName2, ref KSQL_SEQ);
        }

        /// <summary>
        /// Hides the base static so a call through this type reads T_BAS_SQLIOSTATUS.
        /// </summary>
        public new static void GetReportData(Context ctx, int taskId, string tableName, ref string KSQL_SEQ)
        {
            GetReportData(ctx, taskId, tableName, DataTableName2, ref KSQL_SEQ);
        }
    }
}
