/*
 * Scheduled job that works through the pending rows of T_BAS_GroupLevUpdateJob. Each run first
 * stops the schedule when no row has status '0'. It then purges rows that are processed or older
 * than three days, and loads the rows still pending. Group-rebuild rows are handled one at a time
 * through BusinessDataService; group-level-delete rows are batched per group table. After each
 * call the matching job rows are set to status '1', so the next run purges them. Run catches and
 * logs any exception from this sequence.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn.FormGroup
{
    public class FormGroupUpdateSchedualService : IScheduleService
    {
        #region 常量

        //分组级次计划表
        const string GroupUpJobTable = "T_BAS_GroupLevUpdateJob";

        #endregion

        public void Run(Kingdee.BOS.Context ctx, Schedule schedule)
        {
            try
            {
                this.UpdateGroupLevel(ctx, schedule);
            }
            catch (Exception ex)
            {
                LoggerWithContext.Error(ctx, "BOS", ex.Message, ex);
            }
        }

        private void UpdateGroupLevel(Kingdee.BOS.Context ctx,Schedule schedule)
        {
            //检查是否存在分组级次计划表中，如果不存在则禁用计划任务
            bool hasNoData = this.GetDataCount(ctx) == 0;

            // Stopping the schedule does not end this run: processing goes on below. The count is
            // taken before the purge, so rows older than three days still count as pending here.
            if (hasNoData)
            {
                schedule.Status = ScheduleStatus.Stop;
                schedule.Notes = string.Format("分组级次计划表中没有需要更新的数据，自动停止执行计划，时间：{0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff"));
                // The writer saves the schedule's changed status and notes.
                BOS.App.Core.ScheduleService.ScheduleWriter writer = new BOS.App.Core.ScheduleService.ScheduleWriter();
                writer.UpdateExecuteTime(ctx, schedule);
            }
           
            //1.删除分组级次计划表中已处理或过期的数据
            this.Delete(ctx);

            List<FormGroupUpdateModel> groupDatas = this.GetUpdateData(ctx);


            if (groupDatas.Count == 0)
            {
                return;
            }

            //分组重建
            List<FormGroupUpdateModel> updates = groupDatas.Where(f => f.UpdateType == BOSEnums.FormGroupUpdateType.GroupUpdate).ToList();

            //分组级次删除
            List<FormGroupUpdateModel> deletes = groupDatas.Where(f => f.UpdateType == BOSEnums.FormGroupUpdateType.GroupLevelDelete).ToList();

            // Rows whose type is neither GroupUpdate nor GroupLevelDelete are loaded but stay
            // pending; they leave the table once the three-day purge reaches them.
            BusinessDataService bll = new BusinessDataService();

            //2.执行分组级次重建
            foreach (FormGroupUpdateModel item in updates)
            {
                if (!item.GroupId.IsNullOrEmptyOrWhiteSpace())
                {
                    // Each rebuild row gets its own rebuild call. Afterwards, every job row with
                    // the same table and group id is marked done.
                    bll.UpdateFormGroupLevelByGroupId(ctx, item.GroupTable, item.GroupId.ToString());
                    //更新分组计划表
                    this.UpdateStatusWithGroupId(ctx, item.GroupTable, item.GroupId);
                }
            }

            //3.执行删除分组级次表
            foreach (IGrouping<string, FormGroupUpdateModel> tableDeletes in deletes.GroupBy(f => f.GroupTable))
            {
                // Example: delete rows (A,1), (A,2), (B,5) give two calls, one for table A with
                // ids 1 and 2 and one for table B with id 5. A group from GroupBy is never empty,
                // so the id list is never empty.
                long[]groupids = tableDeletes.Select(s => s.GroupId).ToArray();
                // The id array is passed wrapped as the single element of an object array.
                bll.DeleteFormGroupLevelByGroupId(ctx, tableDeletes.Key, new Object[] {groupids });
                this.UpdateStatusWithGroupIdList(ctx, tableDeletes.Key, groupids);
                              
            }
        }

        //检查是否存在需要执行的数据状态：0
        private int GetDataCount(Kingdee.BOS.Context ctx)
        {
            // Status '0' marks a pending job row and '1' a processed one.
            string sql = string.Format("SELECT COUNT(1) FROM {0} WHERE FSTATUS='0'", FormGroupUpdateSchedualService.GroupUpJobTable);
            return DBUtils.ExecuteScalar<int>(ctx, sql,0);
        }

        /// <summary>
        /// 删除分组计划表
        /// 删除条件：状态：已更新 或者 创建日期大于3天的数据
        /// </summary>
        /// <param name="ctx"></param>
        private void Delete(Kingdee.BOS.Context ctx)
        {
            // The cutoff is three days before the current local time. A run at 09:00 removes rows
            // dated before 09:00 three days earlier, along with every row already at status '1'.
            DateTime  dt = DateTime.Now.AddDays(-3);
            string strSql = string.Format("DELETE FROM {0} WHERE FSTATUS='1' OR FDATE < @FDATE", FormGroupUpdateSchedualService.GroupUpJobTable);
            SqlParam param = new SqlParam("@FDATE", KDDbType.DateTime, dt);
            DBUtils.Execute(ctx, strSql, param);
        }

        private void UpdateStatusWithGroupId(Kingdee.BOS.Context ctx,string groupTable,long groupId)        {
            string strSql = string.Format("UPDATE {0} SET FSTATUS='1' WHERE FGROUPTABLE=@FGROUPTABLE AND FGROUPID=@FGROUPID ", FormGroupUpdateSchedualService.GroupUpJobTable);
            IList<SqlParam>param =new List<SqlParam>(){
                new SqlParam("@FGROUPTABLE",  KDDbType.AnsiString,  groupTable),
                new SqlParam("@FGROUPID",  KDDbType.Int64,  groupId)
            };
            DBUtils.Execute(ctx, strSql, param);
        }

        private void UpdateStatusWithGroupIdList(Kingdee.BOS.Context ctx, string groupTable, long[] groupId)
        {
            // The ids are longs, so the joined text holds only digits, commas and minus signs; ids
            // 1 and 2 give IN (1,2). The table name stays a bound parameter.
            string strSql = string.Format("UPDATE {0} SET FSTATUS='1' WHERE FGROUPTABLE=@FGROUPTABLE AND FGROUPID IN ({1}) ", FormGroupUpdateSchedualService.GroupUpJobTable, String.Join(",",groupId));
            IList<SqlParam> param = new List<SqlParam>(){
                new SqlParam("@FGROUPTABLE",  KDDbType.AnsiString,  groupTable)
            };
            DBUtils.Execute(ctx, strSql, param);
        }

        private List<FormGroupUpdateModel> GetUpdateData(Kingdee.BOS.Context ctx)
        {
            List<FormGroupUpdateModel> res = new List<FormGroupUpdateModel>();
            string strSql = string.Format("SELECT FGROUPTABLE,FGROUPID,FTYPE FROM {0} WHERE FSTATUS ='0'", FormGroupUpdateSchedualService.GroupUpJobTable);
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSql))
            {
                while (reader.Read())
                {
                    if (reader["FGROUPTABLE"] != null && reader["FTYPE"] != null)
                    {
                        // FTYPE is cast straight to FormGroupUpdateType, so its stored integers
                        // must match that enum's values.
                        FormGroupUpdateModel model = new FormGroupUpdateModel()
                        {
                            GroupId = Convert.ToInt64( reader["FGROUPID"]),
                            GroupTable = reader["FGROUPTABLE"].ToString(),
                            UpdateType = (BOSEnums.FormGroupUpdateType)Convert.ToInt32( reader["FTYPE"])
                        };
                        res.Add(model);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Holds one job row: the target group table, the group id and the kind of update to apply.
        /// </summary>
        class FormGroupUpdateModel
        {
            public string GroupTable
            {
                get; set;
            }

            public long GroupId
            {
                get; set;
            }

            public BOSEnums.FormGroupUpdateType UpdateType
            {
                get; set;
            }
        }
    }
}
