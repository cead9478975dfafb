namespace ETModel
{
	public enum TimeUnitType
	{
		Second,
		Minute,
		Hour,
		Day,
		Week,
		Month,
		Year,
		// The calendar units must stay contiguous from MonthFirstAndFifteenth to MonthFirstSunday
		// (CalendarPeriodHelper.IsCalendarUnit).
		MonthFirstAndFifteenth,
		MonthFirstMonday,
		MonthFirstTuesday,
		MonthFirstWednesday,
		MonthFirstThursday,
		MonthFirstFriday,
		MonthFirstSaturday,
		MonthFirstSunday,
	}

	/// <summary>
	/// The game clock. Times are unix seconds; dates are in the server's local time zone.
	/// </summary>
	public class DateMgr
	{
		public static DateMgr Game { get; } = new DateMgr();

		/// <summary>
		/// Seconds added to the real time, for debugging and tests.
		/// </summary>
		public long Offset { get; set; }

		public long NowMs => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + this.Offset * 1000;

		public long Now => this.NowMs / 1000;

		public DateTime GetDate(long time)
		{
			return TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeSeconds(time), TimeZoneInfo.Local).DateTime;
		}

		// A local DateTime back to unix seconds.
		private long GetTime(DateTime date)
		{
			return new DateTimeOffset(date, TimeZoneInfo.Local.GetUtcOffset(date)).ToUnixTimeSeconds();
		}

		public int GetDayStartTime()
		{
			return this.GetDayStartTime(this.Now);
		}

		public int GetDayStartTime(long time)
		{
			return (int)this.GetTime(this.GetDate(time).Date);
		}

		/// <summary>
		/// Today's weekday: 1 Monday .. 7 Sunday.
		/// </summary>
		public int GetDayOfWeek()
		{
			int day = (int)this.GetDate(this.Now).DayOfWeek;
			return day == 0 ? 7 : day;
		}

		/// <summary>
		/// The time n units after refTime. Day and longer units move on the local calendar; the
		/// MonthFirst* units go to the n-th slot after the one holding refTime, at refTime's time of day.
		/// </summary>
		public long GetOffsetTime(long refTime, int n, TimeUnitType unit)
		{
			switch (unit)
			{
				case TimeUnitType.Second:
					return refTime + n;
				case TimeUnitType.Minute:
					return refTime + n * 60L;
				case TimeUnitType.Hour:
					return refTime + n * 3600L;
			}

			DateTime date = this.GetDate(refTime);
			switch (unit)
			{
				case TimeUnitType.Day:
					return this.GetTime(date.AddDays(n));
				case TimeUnitType.Week:
					return this.GetTime(date.AddDays(n * 7));
				case TimeUnitType.Month:
					return this.GetTime(date.AddMonths(n));
				case TimeUnitType.Year:
					return this.GetTime(date.AddYears(n));
			}

			// Same slot numbering as CalendarPeriodHelper: months since January of year 1, two slots
			// a month for MonthFirstAndFifteenth.
			int index = (date.Year - 1) * 12 + date.Month - 1;
			if (unit == TimeUnitType.MonthFirstAndFifteenth)
			{
				index = index * 2 + (date.Day >= 15 ? 1 : 0) + n;
				DateTime month = new DateTime(index / 2 / 12 + 1, index / 2 % 12 + 1, 1);
				return this.GetTime(month.AddDays(index % 2 == 0 ? 0 : 14).Add(date.TimeOfDay));
			}

			index += n;
			DateTime first = new DateTime(index / 12 + 1, index % 12 + 1, 1);
			// MonthFirstMonday..MonthFirstSaturday map to DayOfWeek 1..6, MonthFirstSunday to 0.
			int weekday = ((int)unit - (int)TimeUnitType.MonthFirstMonday + 1) % 7;
			int days = (weekday - (int)first.DayOfWeek + 7) % 7;
			return this.GetTime(first.AddDays(days).Add(date.TimeOfDay));
		}

		/// <summary>
		/// Whole periods of period units from refTime to Now.
		/// </summary>
		public int GetPeriods(long refTime, int period, TimeUnitType unit)
		{
			return this.CalcPeriods(refTime, this.Now, period, unit);
		}
	}
}
