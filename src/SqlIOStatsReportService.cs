/*
 * Fills a report temp table with per-statement IO figures for one detection task, read from
 * T_BAS_SQLAVGIOSTATUS. It follows the same call path as the CPU report: the virtual
 * BuilderReportSql passes its source table to the protected GetReportData, which a subclass reuses
 * with another table. The public static GetReportData and CreateReportHeaders serve callers that
 * have no instance. The header keys match the aliases in the select list.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn
{
    /// <summary>
    /// 数据中心sql语句平均IO读取次数靠前排名
    /// </summary>
    [System.ComponentModel.Description("数据中心sql语句平均IO读取次数靠前排名")]
    public class SqlIOStatsReport : SysReportBaseService
    {
        protected const string DataTableName = "T_BAS_SQLAVGIOSTATUS";

        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            Dictionary<string, object> paraDict = (from fieldItem in (Dictionary<string, object>)filter.CustomParams where fieldItem.Key == "OpenParameter" select (Dictionary<string, object>)fieldItem.Value).FirstOrDefault();
            // A missing FTaskID skips the select; the base method is still called.
            if (paraDict.ContainsKey("FTaskID"))
            {
                BuilderReportSql(int.Parse(paraDict["FTaskID"].ToString()), tableName);
            }
            base.BuilderReportSqlAndTempTable(filter, tableName);
        }

        /// <summary>
        /// This method is virtual so a subclass can read the same columns from another table.
        /// </summary>
        public virtual void BuilderReportSql(int taskId, string tableName)
        {
            GetReportData(this.Context, taskId, tableName, DataTableName, ref KSQL_SEQ);
        }

       

        public override ReportHeader GetReportHeaders(IRptParams filter)
        {
            return CreateReportHeaders(filter);
        }

        public static ReportHeader CreateReportHeaders(IRptParams filter)
        {
            ReportHeader header = new ReportHeader();
            header.AddChild("FAVGLOGICALS", new LocaleValue(ResManager.LoadKDString("平均逻辑/次数", "002006000001103", SubSystemType.KDS, new object[0])));
            header.AddChild("FAVGPHYSREADS", new LocaleValue(ResManager.LoadKDString("平均物理读/次数", "002006000001104", SubSystemType.KDS, new object[0])));
            header.AddChild("FTOTALLOGICALREADS", new LocaleValue(ResManager.LoadKDString("总逻辑读/次数", "002006000001105", SubSystemType.KDS, new object[0])));
            header.AddChild("FTOTALLOGICALWRITES", new LocaleValue(ResManager.LoadKDString("总逻辑写/次数", "002006000001106", SubSystemType.KDS, new object[0])));
            header.AddChild("FEXECUTIONCOUNT", new LocaleValue(ResManager.LoadKDString("执行次数", "002006000001100", SubSystemType.KDS, new object[0])));
            header.AddChild("FSQLTEXT", new LocaleValue(ResManager.LoadKDString("SQL脚本", "002006000001101", SubSystemType.KDS, new object[0])));
            // Indexes follow AddChild order: the five counts are typed as big integers at width
            // 120, and the SQL text column at width 150 keeps its default type.
            var collection = header.GetChilds();
            collection[0].Width = 120;
            collection[0].ColType = SqlStorageType.SqlBigInt;
            collection[1].Width = 120;
            collection[1].ColType = SqlStorageType.SqlBigInt;
            collection[2].Width = 120;
            collection[2].ColType = SqlStorageType.SqlBigInt;
            collection[3].Width = 120;
            collection[3].ColType = SqlStorageType.SqlBigInt;
            collection[4].Width = 120;
            collection[4].ColType = SqlStorageType.SqlBigInt;
            collection[5].Width = 150;
            return header;
        }

        public static void GetReportData(Context ctx, int taskId, string tableName, ref string KSQL_SEQ)
        {
            GetReportData(ctx, taskId, tableName, DataTableName, ref KSQL_SEQ);
        }

        protected static void GetReportData(Context ctx, int taskId, string tableName,string sourceTable, ref string KSQL_SEQ)
        {
            // Average logical reads and writes are summed into one FAVGLOGICALS column, e.g. 120
            // reads plus 30 writes gives 150. The lines starting with -- are SQL comments and
            // select nothing. The placeholders are the sequence column, the target temp table, the
            // source table and the task id.
            var strSQL = @" 
SELECT --FAVGLOGICALREADS as  FAVGLOGICALREADS
     --, FAVGLOGICALWRITES as  FAVGLOGICALWRITES
     (FAVGLOGICALREADS + FAVGLOGICALWRITES) as  FAVGLOGICALS 
     , FAVGPHYSREADS as FAVGPHYSREADS
     , FTOTALLOGICALREADS as FTOTALLOGICALREADS
     , FTOTALLOGICALWRITES as FTOTALLOGICALWRITES 
     , FEXECUTIONCOUNT as FEXECUTIONCOUNT
     , FSQLText as FSQLTEXT
     , {0} 
INTO {1}     
FROM {2} 
WHERE FDETECTIONTASKID = {3}
";
            // The sequence template's {0} slot gets FID ascending, and the filled text is written
            // back to the caller's field through ref.
            KSQL_SEQ = string.Format(KSQL_SEQ, " (FID) ASC "); // 按指定序号增加自然序号字段
            strSQL = string.Format(strSQL, KSQL_SEQ, tableName, sourceTable, taskId);
            DBUtils.Execute(ctx, strSQL);
        }
    }
}
