/*
 * Fills a report temp table with per-statement CPU time for one detection task, read from
 * T_BAS_SQLAVGCPUTIME. The instance path runs BuilderReportSqlAndTempTable, then the virtual
 * BuilderReportSql, then the protected GetReportData that takes a source table. A subclass can
 * therefore swap the table by overriding BuilderReportSql. The public static GetReportData and
 * CreateReportHeaders let another report build the same data and columns without an instance.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Data;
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
    /// 数据中心SQL语句CPU平均耗时
    /// </summary>
    [System.ComponentModel.Description("数据中心SQL语句CPU平均耗时")]
    public class SqlAvgCPUTimeReport : SysReportBaseService
    {
        protected const string DataTableName = "T_BAS_SQLAVGCPUTIME";

        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            Dictionary< string, object> paraDict= (from fieldItem in (Dictionary<string, object>)filter.CustomParams where fieldItem.Key == "OpenParameter" select (Dictionary<string, object>)fieldItem.Value).FirstOrDefault();
            // Without FTaskID no data is selected, but the base method still runs.
            if (paraDict.ContainsKey("FTaskID"))
            {
                BuilderReportSql(int.Parse(paraDict["FTaskID"].ToString()), tableName);
            }
            base.BuilderReportSqlAndTempTable(filter, tableName);
        }
        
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
            header.AddChild("FTOTALCPUTIME", new LocaleValue(ResManager.LoadKDString("总耗时/秒(s)", "002006000001098", SubSystemType.KDS, new object[0])));
            header.AddChild("FAVGCPUTIME", new LocaleValue(ResManager.LoadKDString("平均耗时/秒(s)", "002006000001099", SubSystemType.KDS, new object[0])));
            header.AddChild("FEXECUECOUNT", new LocaleValue(ResManager.LoadKDString("执行次数", "002006000001100", SubSystemType.KDS, new object[0])));
            header.AddChild("FSTATEMENTTEXT", new LocaleValue(ResManager.LoadKDString("SQL脚本", "002006000001101", SubSystemType.KDS, new object[0])));
            // Children come back in AddChild order, so the indexes below follow the four columns
            // above; the SQL text column keeps its default type.
            var collection = header.GetChilds();
            collection[0].Width = 140;
            collection[0].ColType = SqlStorageType.SqlDecimal;
            collection[1].Width = 140;
            collection[1].ColType = SqlStorageType.SqlDecimal;
            collection[2].Width = 110;
            collection[2].ColType = SqlStorageType.SqlBigInt;
            collection[3].Width = 150;
            return header;
        }

        public static void GetReportData(Context ctx, int taskId, string tableName,ref string KSQL_SEQ)
        {
            GetReportData(ctx, taskId, tableName, DataTableName, ref KSQL_SEQ);
        }

        protected static void GetReportData(Context ctx, int taskId, string tableName,string sourceTable ,ref string KSQL_SEQ)
        {
            // The stored times are cast to DECIMAL(22,0) so the divisions are decimal, then
            // divided by 1,000,000 and held to six decimals for the seconds columns, e.g. 2500000
            // becomes 2.500000. In the template, {0} is the sequence column, {1} the temp table
            // created by SELECT INTO, {2} the source table and {3} the task id.
            var strSQL = @" 
SELECT CONVERT(DECIMAL(16,6), CONVERT(DECIMAL(22,0),FTOTALCPUTIME) /1000 / 1000) as FTOTALCPUTIME
     , CONVERT(DECIMAL(16,6), CONVERT(DECIMAL(22,0),FAVGCPUTIME) /1000 / 1000) as FAVGCPUTIME     
     , FEXECUECOUNT as FEXECUECOUNT
     , FSQLText as FSTATEMENTTEXT
     , {0} 
INTO {1}     
FROM {2}
WHERE FDETECTIONTASKID = {3}
";
            // KSQL_SEQ holds a template with a {0} slot for the ordering. It is filled with FID
            // ascending and stored back through the ref parameter before being placed in the
            // select list.
            KSQL_SEQ = string.Format(KSQL_SEQ," FID ASC "); // 按指定序号增加自然序号字段
            strSQL = string.Format(strSQL, KSQL_SEQ, tableName, sourceTable, taskId);
            DBUtils.Execute(ctx, strSQL);
        }
    }
}
