// Stand-in for the Kingdee BOS platform: the weekly and monthly times of a warn cycle.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Time
{
    /// <summary>every IntervalWeek weeks (counted from the week of the begin day) on the chosen days, Sunday first</summary>
    public class WarnScheduleWeek
    {
        public int IntervalWeek { get; set; }

        public List<bool> weekList { get; set; }

        /// <summary>the first time at the begin day's time of day that is on the schedule and after from (or at it, when include)</summary>
        public DateTime GetNextDateTime(DateTime beginDay, DateTime from, bool include)
        {
            DateTime beginWeek = beginDay.Date.AddDays(-(int)beginDay.DayOfWeek);
            return WarnSchedule.Next(beginDay, from, include, day =>
                weekList[(int)day.DayOfWeek] && (day.AddDays(-(int)day.DayOfWeek) - beginWeek).Days / 7 % Math.Max(IntervalWeek, 1) == 0);
        }
    }

    /// <summary>each month on the day monthDay, or (IsMonthDateTime) on the monthWeek-th weekDay (0 is Sunday; week 5 is the last)</summary>
    public class WarnScheduleMonth
    {
        public int monthDay { get; set; }

        public bool IsMonthDateTime { get; set; }

        public string monthWeek { get; set; }

        public string weekDay { get; set; }

        public DateTime GetNextDateTime(DateTime beginDay, DateTime from, bool include)
        {
            return WarnSchedule.Next(beginDay, from, include, IsOnSchedule);
        }

        private bool IsOnSchedule(DateTime day)
        {
            int daysInMonth = DateTime.DaysInMonth(day.Year, day.Month);
            if (!IsMonthDateTime)
            {
                return day.Day == Math.Min(monthDay, daysInMonth);
            }
            int week = Convert.ToInt32(monthWeek);
            return (int)day.DayOfWeek == Convert.ToInt32(weekDay)
                && (week >= 5 ? day.Day + 7 > daysInMonth : (day.Day - 1) / 7 + 1 == week);
        }
    }

    internal static class WarnSchedule
    {
        internal static DateTime Next(DateTime beginDay, DateTime from, bool include, Func<DateTime, bool> isOnSchedule)
        {
            DateTime day = (from > beginDay ? from : beginDay).Date;
            for (int i = 0; i < 366 * 8; i++, day = day.AddDays(1))
            {
                DateTime time = day + beginDay.TimeOfDay;
                if (time >= beginDay && (include ? time >= from : time > from) && isOnSchedule(day))
                {
                    return time;
                }
            }
            throw new InvalidOperationException("the warn cycle chooses no day");
        }
    }
}
