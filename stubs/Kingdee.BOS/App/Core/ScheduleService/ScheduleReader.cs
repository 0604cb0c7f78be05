// Stand-in for the Kingdee BOS platform: reads and writes the schedules (T_BAS_SCHEDULEINFO).
using System;
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;

namespace Kingdee.BOS.App.Core.ScheduleService
{
    public class ScheduleReader
    {
        /// <summary>the schedule with this id, null where there is none</summary>
        public Schedule GetScheduleByTypeId(Context ctx, string scheduleTypeId)
        {
            DataTable rows = DBUtils.ExecuteDataSet(ctx, "SELECT FID, FNAME, FEXECUTEINTERVAL, FEXECUTEINTERVALUNIT, FEXECUTETIME, FCRON, FSTATUS, FNOTES FROM T_BAS_SCHEDULEINFO WHERE FID = @id",
                new List<SqlParam> { new SqlParam("@id", DbType.String, scheduleTypeId) }).Tables[0];
            if (rows.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = rows.Rows[0];
            return new Schedule
            {
                ScheduleTypeId = Convert.ToString(row["FID"]),
                Name = Convert.ToString(row["FNAME"]),
                ExecuteInterval = Convert.ToInt32(row["FEXECUTEINTERVAL"]),
                ExecuteIntervalUnit = Convert.ToInt32(row["FEXECUTEINTERVALUNIT"]),
                ExecuteTime = Convert.ToDateTime(row["FEXECUTETIME"]),
                Cron = Convert.ToString(row["FCRON"]),
                Status = (ScheduleStatus)Convert.ToInt32(row["FSTATUS"]),
                Notes = Convert.ToString(row["FNOTES"])
            };
        }
    }

    public class ScheduleWriter
    {
        /// <summary>writes the schedule's execute time, status and notes</summary>
        public void UpdateExecuteTime(Context ctx, Schedule schedule)
        {
            DBUtils.Execute(ctx, "UPDATE T_BAS_SCHEDULEINFO SET FEXECUTETIME = @time, FSTATUS = @status, FNOTES = @notes WHERE FID = @id", new List<SqlParam>
            {
                new SqlParam("@time", DbType.String, schedule.ExecuteTime.ToString(SqlFunctions.DateFormat)),
                new SqlParam("@status", DbType.Int32, (int)schedule.Status),
                new SqlParam("@notes", DbType.String, schedule.Notes),
                new SqlParam("@id", DbType.String, schedule.ScheduleTypeId)
            });
        }
    }
}
