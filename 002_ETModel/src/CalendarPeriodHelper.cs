/*
 * Counts how many whole periods lie between two times, for fixed-length units, months, years, and
 * calendar units tied to a day of the month or a weekday. DateMgr turns stored times into DateTime
 * values and computes offsets. The calendar units count schedule slots by index: half-months or
 * months counted from year 1. Each index can be turned back into a slot start that keeps the start
 * time's time of day. The debug checks use the period count and the offset to confirm that a
 * restored time falls exactly on a schedule boundary.
 */
using System;
using System.Diagnostics;

namespace ETModel
{
    public static class CalendarPeriodHelper
    {
        /// <summary>
        /// Every enum value from MonthFirstAndFifteenth to MonthFirstSunday inclusive counts as
        /// calendar, so this depends on the numeric order of those members.
        /// </summary>
        private static bool IsCalendarUnit(TimeUnitType unit)
        {
            return unit >= TimeUnitType.MonthFirstAndFifteenth && unit <= TimeUnitType.MonthFirstSunday;
        }

        [Conditional("DEBUG")]
        public static void ValidateStartTime(DateMgr date, long startTime, TimeUnitType unit)
        {
        }

        /// <summary>
        /// The step count is offset times interval, so offset 3 with interval 2 moves six units
        /// from refTime.
        /// </summary>
        public static long GetOffsetTime(DateMgr date, long refTime, int offset, TimeUnitType unit, int interval = 1)
        {
            return date.GetOffsetTime(refTime, offset * interval, unit);
        }

        public static int GetPeriods(DateMgr date, long refTime, int period, TimeUnitType unit)
        {
            return date.GetPeriods(refTime, period, unit);
        }

        /// <summary>
        /// Calls are removed unless DEBUG is defined. A non-positive restoreTime or a non-calendar
        /// unit is skipped.
        /// </summary>
        [Conditional("DEBUG")]
        public static void ValidateRestoreTime(DateMgr date, long initialTime, long restoreTime, int interval, TimeUnitType unit, string name)
        {
            if (restoreTime <= 0 || !IsCalendarUnit(unit))
                return;

            // Whole periods are counted from initialTime and then added back; a restore time
            // between two slot starts comes back as an earlier slot and throws.
            int periods = CalcPeriods(date, initialTime, restoreTime, interval, unit);
            if (restoreTime != GetOffsetTime(date, initialTime, periods, unit, interval))
                throw new InvalidOperationException($"[{name}] 恢复的周期起点与当前日历排期不一致。");
        }

        [Conditional("DEBUG")]
        public static void ValidatePeriodEndTime(long endTime, long nextStartTime, TimeUnitType unit, string name)
        {
            // Only calendar units are checked; a period may end exactly at the next start.
            if (IsCalendarUnit(unit) && endTime > nextStartTime)
                throw new InvalidOperationException($"[{name}] 日历周期的最后节点晚于下一期开启时间。");
        }

        public static int CalcPeriods(this DateMgr date, long fromTime, long toTime, int period, TimeUnitType unit)
        {
            DateTime from = date.GetDate(fromTime);
            DateTime to = date.GetDate(toTime);
            // Equal or reversed times give zero before any unit is examined.
            if (to <= from)
                return 0;

            switch (unit)
            {
                case TimeUnitType.Second:
                    // The cast truncates before the division, so 150 seconds with period 60 gives
                    // 2.
                    return (int)(to - from).TotalSeconds / period;

                case TimeUnitType.Minute:
                    return (int)(to - from).TotalMinutes / period;

                case TimeUnitType.Hour:
                    return (int)(to - from).TotalHours / period;

                case TimeUnitType.Day:
                    return (int)(to - from).TotalDays / period;

                case TimeUnitType.Week:
                    // A week is counted as 604800 seconds times period.
                    return (int)(to - from).TotalSeconds / (period * 60 * 60 * 24 * 7);

                case TimeUnitType.Month:
                {
                    // The month difference ignores the day, so the AddMonths check below drops an
                    // unfinished last period. For example, the 15th at 10:00 to the 15th two
                    // months later at 09:00 gives 2, then 1.
                    int months = to.Month - from.Month;
                    int years = to.Year - from.Year;
                    if (years > 0)
                        months += years * 12;

                    int result = months / period;
                    if (result <= 0)
                        return 0;

                    return from.AddMonths(result * period) <= to ? result : result - 1;
                }

                case TimeUnitType.Year:
                {
                    // June 1 to May 1 of the next year gives 1 here, but AddYears(1) passes May 1,
                    // so the result is 0.
                    int result = (to.Year - from.Year) / period;
                    if (result <= 0)
                        return 0;

                    return from.AddYears(result * period) <= to ? result : result - 1;
                }

                case TimeUnitType.MonthFirstAndFifteenth:
                case TimeUnitType.MonthFirstMonday:
                case TimeUnitType.MonthFirstTuesday:
                case TimeUnitType.MonthFirstWednesday:
                case TimeUnitType.MonthFirstThursday:
                case TimeUnitType.MonthFirstFriday:
                case TimeUnitType.MonthFirstSaturday:
                case TimeUnitType.MonthFirstSunday:
                {
                    int startIndex = GetIndex(from, unit);
                    int endIndex = GetIndex(to, unit);
                    // The end slot's start uses from's time of day. For MonthFirstAndFifteenth,
                    // Jan 1 09:00 to Feb 14 08:00 gives indexes n and n+2, Feb 1 09:00 is not
                    // after to, so the result is 2 for period 1.
                    if (to < CreateStart(endIndex, from.TimeOfDay, unit))
                        endIndex--;
                    return (endIndex - startIndex) / period;
                }

                default:
                    throw new NotSupportedException($"{unit} is not supported.");
            }
        }

        private static int GetIndex(DateTime date, TimeUnitType unit)
        {
            // The month count starts from year 1, so it is never negative for a valid DateTime.
            int monthIndex = (date.Year - 1) * 12 + date.Month - 1;

            switch (unit)
            {
                case TimeUnitType.MonthFirstAndFifteenth:
                    // The 15th and later days fall in the second half-month slot.
                    return monthIndex * 2 + (date.Day >= 15 ? 1 : 0);

                case TimeUnitType.MonthFirstMonday:
                case TimeUnitType.MonthFirstTuesday:
                case TimeUnitType.MonthFirstWednesday:
                case TimeUnitType.MonthFirstThursday:
                case TimeUnitType.MonthFirstFriday:
                case TimeUnitType.MonthFirstSaturday:
                case TimeUnitType.MonthFirstSunday:
                    // Weekday units have one slot per month, so their index is the month index.
                    return monthIndex;

                default:
                    throw new NotSupportedException($"不支持的日历周期：{unit}");
            }
        }

        private static DateTime CreateStart(int index, TimeSpan timeOfDay, TimeUnitType unit)
        {
            if (index < 0)
                throw new ArgumentOutOfRangeException(nameof(index));

            // Half-month indexes hold two slots per month, so the month index is the index halved.
            int monthIndex = unit == TimeUnitType.MonthFirstAndFifteenth ? index / 2 : index;
            DateTime monthStart = new DateTime(monthIndex / 12 + 1, monthIndex % 12 + 1, 1);
            int dayOffset;

            if (unit == TimeUnitType.MonthFirstAndFifteenth)
            {
                // An offset of 14 from the 1st lands on the 15th.
                dayOffset = index % 2 == 0 ? 0 : 14;
            }
            else
            {
                DayOfWeek weekday;
                switch (unit)
                {
                    case TimeUnitType.MonthFirstMonday:
                        weekday = DayOfWeek.Monday;
                        break;
                    case TimeUnitType.MonthFirstTuesday:
                        weekday = DayOfWeek.Tuesday;
                        break;
                    case TimeUnitType.MonthFirstWednesday:
                        weekday = DayOfWeek.Wednesday;
                        break;
                    case TimeUnitType.MonthFirstThursday:
                        weekday = DayOfWeek.Thursday;
                        break;
                    case TimeUnitType.MonthFirstFriday:
                        weekday = DayOfWeek.Friday;
                        break;
                    case TimeUnitType.MonthFirstSaturday:
                        weekday = DayOfWeek.Saturday;
                        break;
                    case TimeUnitType.MonthFirstSunday:
                        weekday = DayOfWeek.Sunday;
                        break;
                    default:
                        throw new NotSupportedException($"不支持的日历周期：{unit}");
                }

                // If the month starts on a Wednesday, a Monday unit gives (1 - 3 + 7) % 7 = 5,
                // which is the 6th.
                dayOffset = ((int)weekday - (int)monthStart.DayOfWeek + 7) % 7;
            }

            return monthStart.AddDays(dayOffset).Add(timeOfDay);
        }
    }
}
