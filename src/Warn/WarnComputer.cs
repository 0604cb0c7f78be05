/*
 * Computes the next run time of a warning cycle held in a dynamic object. A caller sets Context
 * and CycleObj, then calls ExcuteCycleExecuteTime. That method reads the cycle unit, the time of
 * day and the begin time, fetches the system time, and hands off to a day, week or month helper.
 * Each helper builds the begin date at the configured time of day and returns it if it is still
 * ahead of the system time; otherwise it returns one computed from the system time. Child settings
 * are always read from the first row of the matching collection.
 */
using System;
using System.Collections.Generic;

using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Warn.Time;
using Kingdee.BOS.Core.Metadata.OrgStructrue;
using Kingdee.BOS.Core.Common;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DB;
using Kingdee.BOS.Orm.Permission;
using Kingdee.BOS.App;
using Kingdee.BOS.Core.Warn;

namespace Kingdee.BOS.App.ServicePlugIn.Warn
{
    public class WarnComputer
    {
        /// <summary>
        /// Holds UNIT, EXECUTETIME and BEGINTIME and the child collections WARNCYCLEDAY,
        /// WARNCYCLEWEEK and WARNCYCLEMONTH. The helper for the chosen unit indexes row 0 of its
        /// collection, so an empty collection throws.
        /// </summary>
        public DynamicObject CycleObj { get; set; }
        public Context Context { get; set; }

        /// <summary>
        /// 执行预警方案时间
        /// </summary>
        /// <returns></returns>
        public DateTime ExcuteCycleExecuteTime()
        {
            ITimeService timeService = ServiceFactory.GetTimeService(this.Context);

            DateTime executeTime;
            // Unit 2 reads WARNCYCLEDAY, 3 reads WARNCYCLEWEEK and 4 reads WARNCYCLEMONTH. Any
            // other value returns the current system time unchanged.
            int Unit = Convert.ToInt32(CycleObj["UNIT"]);
            DateTime ExecuteTime = Convert.ToDateTime(CycleObj["EXECUTETIME"]);
            DateTime BeginTime = Convert.ToDateTime(CycleObj["BEGINTIME"]);
            DateTime SystemDateTime = timeService.GetSystemDateTime(this.Context);

            // Only the time-of-day part of EXECUTETIME is kept. The helpers append it to a date
            // string and parse the result back into a DateTime.
            string currentdatetime = ExecuteTime.ToString("HH:mm:ss");


            switch (Unit)
            {
                case 2:
                    executeTime = EnableSaveWarnCycleSetDay(currentdatetime, BeginTime, SystemDateTime);
                    break;
                case 3:
                    executeTime = EnableSaveWarnCycleSetWeek(currentdatetime, BeginTime, SystemDateTime);
                    break;
                case 4:
                    executeTime = EnableWarnCycleSetMonth(currentdatetime, BeginTime, SystemDateTime);
                    break;
                default:
                    executeTime = SystemDateTime;
                    break;
            }
            return executeTime;
        }


        private DateTime EnableSaveWarnCycleSetDay(string ExecuteTime, DateTime BeginTime, DateTime SystemDateTime)
        {
            DateTime secheduleTime;
            int day = Convert.ToInt32(((DynamicObjectCollection)CycleObj["WARNCYCLEDAY"])[0]["DAY"].ToString());
            string currenday = SystemDateTime.ToString("yyyy/MM/dd");
            string systemday = SystemDateTime.ToString("yyyy/MM/dd");

            DateTime currenTime = Convert.ToDateTime(currenday + " " + ExecuteTime);
            DateTime BeginTime_day = Convert.ToDateTime(BeginTime.ToString("yyyy/MM/dd") + " " + ExecuteTime);

            // Three cases are tried in order: the begin date at the run time if it is still in the
            // future, else today at the run time if that has not yet passed, else today at the run
            // time plus the interval. Equal times count as passed because Compare must be greater
            // than zero. Example: with run time 09:00, a past begin date and interval 3, a system
            // time of 10:00 gives 09:00 three days after today, while 08:00 gives 09:00 today.
            if (DateTime.Compare(BeginTime_day, SystemDateTime) > 0)
            {
                secheduleTime = BeginTime_day;
            }
            else if (DateTime.Compare(currenTime, SystemDateTime) > 0)
            {
                secheduleTime = currenTime;
            }
            else
            {
                secheduleTime = Convert.ToDateTime(systemday + " " + ExecuteTime).AddDays(day);
            }

            return secheduleTime;
        }

        private DateTime EnableSaveWarnCycleSetWeek(string ExecuteTime, DateTime BeginTime, DateTime SystemDateTime)
        {
            DateTime secheduleTime;
            int IntervalWeek;
            IntervalWeek = Convert.ToInt32(((DynamicObjectCollection)CycleObj["WARNCYCLEWEEK"])[0]["FTextWeek"].ToString());

            DateTime BeginTime_day = Convert.ToDateTime(BeginTime.ToString("yyyy/MM/dd") + " " + ExecuteTime);

            // The schedule receives the week interval from FTextWeek and the seven weekday flags
            // before it is queried.
            WarnScheduleWeek weeksche = new WarnScheduleWeek();

            weeksche.IntervalWeek = IntervalWeek;

            List<bool> weekDay = ChooseWeekDay();

            weeksche.weekList = weekDay;

            // The schedule is first asked for an occurrence anchored at the begin time. Only when
            // that result is not later than now is it asked again from the system time, with the
            // final flag false.
            DateTime begChoseTime = weeksche.GetNextDateTime(BeginTime_day, BeginTime, true);

            if (DateTime.Compare(begChoseTime, SystemDateTime) > 0)
            {
                secheduleTime = begChoseTime;
            }
            else
            {
                secheduleTime = weeksche.GetNextDateTime(BeginTime_day, SystemDateTime, false);
            }
            return secheduleTime;
        }
        /// <summary>
        /// Returns the seven weekday flags from the first WARNCYCLEWEEK row, with Sunday at index 0
        /// through Saturday at index 6, the same order as DayOfWeek values. Convert.ToBoolean on a
        /// string accepts only "True" or "False" text, ignoring case and surrounding spaces, and
        /// throws FormatException for anything else.
        /// </summary>
        private List<bool> ChooseWeekDay()
        {
            bool Sunday = Convert.ToBoolean(((DynamicObjectCollection)CycleObj["WARNCYCLEWEEK"])[0]["FSunday"].ToString());
            bool Monday = Convert.ToBoolean(((DynamicObjectCollection)CycleObj["WARNCYCLEWEEK"])[0]["FMonday"].ToString());
            bool FTuesday = Convert.ToBoolean(((DynamicObjectCollection)CycleObj["WARNCYCLEWEEK"])[0]["FTuesday"].ToString());
            bool FWednesday = Convert.ToBoolean(((DynamicObjectCollection)CycleObj["WARNCYCLEWEEK"])[0]["FWednesday"].ToString());
            bool FThursday = Convert.ToBoolean(((DynamicObjectCollection)CycleObj["WARNCYCLEWEEK"])[0]["FThursday"].ToString());
            bool FFriday = Convert.ToBoolean(((DynamicObjectCollection)CycleObj["WARNCYCLEWEEK"])[0]["FFriday"].ToString());
            bool FSaturday = Convert.ToBoolean(((DynamicObjectCollection)CycleObj["WARNCYCLEWEEK"])[0]["FSaturday"].ToString());

            return new List<bool>(7) { Sunday, Monday, FTuesday, FWednesday, FThursday, FFriday, FSaturday };
        }

        private DateTime EnableWarnCycleSetMonth(string ExecuteTime, DateTime BeginTime, DateTime SystemDateTime)
        {
            DateTime secheduleTime;
            // MoonWeekType 0 selects a fixed day of the month from the Integer field. Any other
            // value sets IsMonthDateTime and passes the MoonWeek and WeekDay texts to the
            // schedule.
            int weeksele = Convert.ToInt32(((DynamicObjectCollection)CycleObj["WARNCYCLEMONTH"])[0]["MoonWeekType"].ToString());

            DateTime BeginTime_day = Convert.ToDateTime(BeginTime.ToString("yyyy/MM/dd") + " " + ExecuteTime);

            WarnScheduleMonth monthsche = new WarnScheduleMonth();
            if (weeksele == 0)
            {
                int MoonDay = Convert.ToInt32(((DynamicObjectCollection)CycleObj["WARNCYCLEMONTH"])[0]["Integer"].ToString());
                monthsche.monthDay = MoonDay;
                DateTime begChoseTime = monthsche.GetNextDateTime(BeginTime_day, BeginTime, true);
                // Uses the same rule as the other units: the occurrence anchored at the begin time
                // is kept if it is after now, otherwise the schedule is asked again from the
                // system time. Both calls pass true.
                if (DateTime.Compare(begChoseTime, SystemDateTime) > 0)
                {
                    secheduleTime = begChoseTime;
                }
                else
                {
                    secheduleTime = monthsche.GetNextDateTime(BeginTime_day, SystemDateTime, true);
                }
                return secheduleTime;
            }
            else
            {
                monthsche.IsMonthDateTime = true;
                monthsche.monthWeek = ((DynamicObjectCollection)CycleObj["WARNCYCLEMONTH"])[0]["MoonWeek"].ToString();
                monthsche.weekDay = ((DynamicObjectCollection)CycleObj["WARNCYCLEMONTH"])[0]["WeekDay"].ToString();
                DateTime bChoseTime = monthsche.GetNextDateTime(BeginTime_day, BeginTime, true);
                if (DateTime.Compare(bChoseTime, SystemDateTime) > 0)
                {
                    secheduleTime = bChoseTime;
                }
                else
                {
                    secheduleTime = monthsche.GetNextDateTime(BeginTime_day, SystemDateTime, true);
                }
                return secheduleTime;
            }
        }

    }
}
