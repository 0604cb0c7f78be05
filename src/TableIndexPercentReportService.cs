/*
 * Fills a report temp table with index ratios for one detection task: table name, index name, and
 * a ratio held to two decimals, numbered in table-then-index order. BuilderReportSqlAndTempTable
 * reads FTaskID from the OpenParameter dictionary. GetReportData then selects from the table named
 * by the virtual DataTableName property, so a subclass can change the source by overriding it.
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
    [System.ComponentModel.Description("数据中心业务表索引检测报告")]
    public class TableIndexPercentReport : SysReportBaseService
    {
        protected virtual string  DataTableName
        {
            get
            {
                return "T_BAS_TABLEINDEXPERCENT";
            }
        }
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            Dictionary<string, object> paraDict = (from fieldItem in (Dictionary<string, object>)filter.CustomParams where fieldItem.Key == "OpenParameter" select (Dictionary<string, object>)fieldItem.Value).FirstOrDefault();
            // Without FTaskID no select runs, but the base call still does.
            if (paraDict.ContainsKey("FTaskID"))
            {
                GetReportData(int.Parse(paraDict["FTaskID"].ToString()), tableName);
            }
            base.BuilderReportSqlAndTempTable(filter, tableName);
        }

        public override ReportHeader GetReportHeaders(IRptParams filter)
        {
            ReportHeader header = new ReportHeader();
            header.AddChild("FTABLENAME", new LocaleValue(ResManager.LoadKDString("表名", "002006000001107", SubSystemType.KDS, new object[0])));
            header.AddChild("FINDEXNAME", new LocaleValue(ResManager.LoadKDString("索引名称", "002006000001108", SubSystemType.KDS, new object[0])));
            header.AddChild("FPERCENT", new LocaleValue(ResManager.LoadKDString("索引比率", "002006000001109", SubSystemType.KDS, new object[0])));
            // Indexes follow AddChild order; only the ratio column gets a decimal type.
            var collection = header.GetChilds();
            collection[0].Width = 280;
            collection[1].Width = 280;
            collection[2].ColType = SqlStorageType.SqlDecimal;
            collection[2].Width = 140;
            return header;
        }

        public virtual void GetReportData(int taskId, string tableName)
        {
            // CONVERT to DECIMAL(16,2) rounds the ratio to two places, e.g. 87.456 becomes 87.46.
            var strSQL = @" 
SELECT FTABLENAME
     , FINDEXNAME  
     , CONVERT(DECIMAL(16,2), FPERCENT) as FPERCENT
     , {0} 
INTO {1}     
FROM {2} 
WHERE FDETECTIONTASKID = {3}
";
            // The sequence template's {0} slot gets the ordering by table name and then index
            // name, both ascending, and the result is stored back into KSQL_SEQ.
            KSQL_SEQ = string.Format(KSQL_SEQ," FTABLENAME ASC, FINDEXNAME"); // 按指定序号增加自然序号字段
            strSQL = string.Format(strSQL, KSQL_SEQ, tableName, DataTableName, taskId);
            DBUtils.Execute(this.Context, strSQL);
        }
    }
}
