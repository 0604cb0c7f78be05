/*
 * Report service that ranks the table disk usage recorded by a detection task.
 * BuilderReportSqlAndTempTable reads FTaskID from the OpenParameter custom parameters and lets
 * GetReportData copy that task's rows into the report's temporary table. The copied columns are
 * aliased to the keys that GetReportHeaders declares, and then the base builder runs.
 */
using System.Collections.Generic;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.DataEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Enums;
using System.ComponentModel;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.ServicePlugIn
{
    [Description("数据中心表空间占用排名")]
    public class TableDiskSpaceUsing : SysReportBaseService
    {
        /// <summary>
        /// Source table of stored disk usage rows, filtered by FDETECTIONTASKID.
        /// </summary>
        private string DataTableName = "T_BAS_TABLEDISKSPACEUSING";
       
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            // The cast expects CustomParams to be a dictionary holding a dictionary under
            // "OpenParameter".
            Dictionary<string, object> customParameter = (Dictionary<string, object>)((Dictionary<string, object>)filter.CustomParams)["OpenParameter"];
         
            // Without FTaskID nothing is inserted here, and only the base builder runs.
            if (customParameter.ContainsKey("FTaskID"))
            {
                // int.Parse throws when FTaskID is not an integer string.
                GetReportData(int.Parse(customParameter["FTaskID"].ToString()), tableName);
            }
            base.BuilderReportSqlAndTempTable(filter, tableName);
        }
        /// <summary>
        /// 获取报表信息
        /// </summary>
        /// <param name="taskId">检测任务ID</param>
        /// <param name="tableName">临时表名称</param>
        public void GetReportData(int taskId ,string tableName)
        {
            // Placeholders: {0} is the row sequence expression, {1} the temporary table, {2} the
            // source table, and {3} the task id. SELECT … INTO creates the temporary table as it
            // fills it.
            string sql = " \r\nSELECT FNAME as FNAMEINFO\r\n     , FROWCOUNT as FROWSINFO\r\n     , FRESERVED as FRESERVED\r\n     , FDATAINFO as FDATAINFO\r\n     , FINDEXSIZE as FINDEXSIZE\r\n     , FUNUSED as FUNUSED\r\n     , FROWSIZE as FEACHROWITEMINFO\r\n     , {0} \r\nINTO {1}     \r\nFROM {2} \r\nWHERE FDETECTIONTASKID = {3}\r\n";
            // The inherited KSQL_SEQ template is overwritten with "FReserved DESC" filled in, so
            // rows are numbered from the largest allocated space down.
            KSQL_SEQ = string.Format(KSQL_SEQ, " FReserved DESC ");
            //插入临时表
            sql = string.Format(sql, KSQL_SEQ, tableName, DataTableName,taskId);

            DBUtils.Execute(Context, sql);
        }   

        /// <summary>
        /// 返回列表列数组
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public override ReportHeader GetReportHeaders(IRptParams filter)
        {
            ReportHeader header = new ReportHeader();
            // Each header key matches a column alias produced in GetReportData, and the columns
            // show only when these names agree.
            header.AddChild("FNAMEINFO", new LocaleValue(ResManager.LoadKDString("表名", "002006000001107", SubSystemType.BOS)));
            header.AddChild("FROWSINFO", new LocaleValue(ResManager.LoadKDString("表行数", "002006000001110", SubSystemType.BOS)));
            header.AddChild("FRESERVED", new LocaleValue(ResManager.LoadKDString("分配的磁盘空间/KB", "002006000001111", SubSystemType.BOS)));
            header.AddChild("FDATAINFO", new LocaleValue(ResManager.LoadKDString("使用的磁盘空间/KB", "002006000001112", SubSystemType.BOS)));
            header.AddChild("FINDEXSIZE", new LocaleValue(ResManager.LoadKDString("索引使用的磁盘空间/KB", "002006000001113", SubSystemType.BOS)));
            header.AddChild("FUNUSED", new LocaleValue(ResManager.LoadKDString("尚未使用的磁盘空间/KB", "002006000001114", SubSystemType.BOS)));
            header.AddChild("FEACHROWITEMINFO", new LocaleValue(ResManager.LoadKDString("每行数据大致占用的磁盘空间/KB", "002006000001115", SubSystemType.BOS)));

            List<ListHeader> children = header.GetChilds();

            // Widths are set by index in AddChild order, so children[0] is FNAMEINFO at 220 and
            // children[6] is FEACHROWITEMINFO at 210. Reordering the AddChild calls changes which
            // column each width applies to.
            children[0].Width = 220;
            children[1].Width = 70;
            children[2].Width = 130;
            children[3].Width = 130;
            children[4].Width = 150;
            children[5].Width = 150;
            children[6].Width = 210;

            return header;
        }        
    }
}
