// Stand-in for the Kingdee BOS platform: a schedule (a row of T_BAS_SCHEDULEINFO).
using System;

namespace Kingdee.BOS.Core
{
    public enum ScheduleStatus
    {
        Ready,
        Stop
    }

    public class Schedule
    {
        public string ScheduleTypeId { get; set; }

        public string Name { get; set; }

        public int ExecuteInterval { get; set; }

        /// <summary>the unit of the interval, a value of the form's combo field</summary>
        public int ExecuteIntervalUnit { get; set; }

        public DateTime ExecuteTime { get; set; }

        public string Cron { get; set; }

        public ScheduleStatus Status { get; set; }

        public string Notes { get; set; }
    }
}
