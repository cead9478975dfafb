namespace ETModel
{
	/// <summary>
	/// The time window of one theme run: open from StartTime to EndTime (unix seconds, -1 when
	/// unset). With an interval the window repeats every interval units after the first start
	/// (calendar-aware), keeping its length. onStart/onStop run from TimerComponent.Update when the
	/// window opens and closes.
	/// </summary>
	public class TimeScheduler
	{
		public string Name { get; private set; }
		public long StartTime { get; private set; } = -1;
		public long EndTime { get; private set; } = -1;

		private readonly long firstStart;
		private readonly long duration;
		private readonly int interval;
		private readonly TimeUnitType unit;
		private readonly Action<TimeScheduler> onStart;
		private readonly Action<TimeScheduler> onStop;
		private bool running;
		private long timerId;
		private bool disposed;

		/// <summary>
		/// start &lt; 0 leaves the window unset; interval 0 means one window only.
		/// </summary>
		public TimeScheduler(string name, long start, long end, Action<TimeScheduler> onStart, Action<TimeScheduler> onStop,
			int interval = 0, TimeUnitType unit = TimeUnitType.Day)
		{
			this.Name = name;
			this.firstStart = start;
			this.duration = end - start;
			this.interval = interval;
			this.unit = unit;
			this.onStart = onStart;
			this.onStop = onStop;
			CalendarPeriodHelper.ValidateStartTime(DateMgr.Game, start, unit);
			this.Reset();
		}

		/// <summary>
		/// Recomputes the window (the current one, else the next) and checks it on the next
		/// TimerComponent.Update.
		/// </summary>
		public void Reset()
		{
			if (this.disposed)
			{
				return;
			}
			TimerComponent.Remove(this.timerId);
			this.Compute();
			this.timerId = TimerComponent.Add(0, this.Check);
		}

		/// <summary>
		/// Stops the timer without calling onStop.
		/// </summary>
		public void Dispose()
		{
			this.disposed = true;
			TimerComponent.Remove(this.timerId);
			this.timerId = 0;
		}

		private void Compute()
		{
			if (this.firstStart < 0)
			{
				this.StartTime = this.EndTime = -1;
				return;
			}
			if (this.interval <= 0)
			{
				this.StartTime = this.firstStart;
				this.EndTime = this.firstStart + this.duration;
				return;
			}
			int k = CalendarPeriodHelper.GetPeriods(DateMgr.Game, this.firstStart, this.interval, this.unit);
			long start = CalendarPeriodHelper.GetOffsetTime(DateMgr.Game, this.firstStart, k, this.unit, this.interval);
			if (DateMgr.Game.Now >= start + this.duration)
			{
				start = CalendarPeriodHelper.GetOffsetTime(DateMgr.Game, this.firstStart, ++k, this.unit, this.interval);
			}
			CalendarPeriodHelper.ValidatePeriodEndTime(start + this.duration,
				CalendarPeriodHelper.GetOffsetTime(DateMgr.Game, this.firstStart, k + 1, this.unit, this.interval), this.unit, this.Name);
			this.StartTime = start;
			this.EndTime = start + this.duration;
		}

		private void Check()
		{
			this.timerId = 0;
			long now = DateMgr.Game.Now;
			if (this.running && (now < this.StartTime || now >= this.EndTime))
			{
				this.running = false;
				this.Call(this.onStop);
			}
			if (this.interval > 0 && this.StartTime >= 0 && now >= this.EndTime)
			{
				this.Compute();
			}
			if (!this.running && this.StartTime >= 0 && now >= this.StartTime && now < this.EndTime)
			{
				this.running = true;
				this.Call(this.onStart);
			}
			// The callbacks may have disposed or reset this scheduler.
			if (!this.disposed && this.timerId == 0 && this.StartTime >= 0 && now < this.EndTime)
			{
				this.timerId = TimerComponent.Add((this.running ? this.EndTime : this.StartTime) * 1000, this.Check);
			}
		}

		private void Call(Action<TimeScheduler> action)
		{
			try
			{
				action?.Invoke(this);
			}
			catch (Exception e)
			{
				Log.Error($"TimeScheduler {this.Name}: {e}");
			}
		}
	}
}
