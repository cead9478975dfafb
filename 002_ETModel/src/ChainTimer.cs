namespace ETModel
{
	/// <summary>
	/// A chain of nodes repeated every period. Period k starts at SetTime + k * interval units
	/// (calendar-aware); node i of it fires at that start + its offset, in the order added, and the
	/// handler reads the node's state from State. After the last node the chain moves to the next period.
	/// Periods wholly missed (the clock jumped) are not replayed.
	/// </summary>
	public class ChainTimer
	{
		public string Name { get; private set; }
		public int State { get; private set; }

		private long startTime;
		private int interval = 1;
		private TimeUnitType unit = TimeUnitType.Day;
		private bool debug;
		private bool skipNode;
		private readonly List<(int offset, int state)> nodes = new();
		private Action<ChainTimer> handler;
		private int period;
		private int index;
		private long timerId;
		private bool disposed;

		public static ChainTimer Create(string name)
		{
			return new ChainTimer { Name = name };
		}

		public ChainTimer SetTime(long start)
		{
			this.startTime = start;
			return this;
		}

		public ChainTimer SetInterval(int n, TimeUnitType unit)
		{
			this.interval = n;
			this.unit = unit;
			return this;
		}

		/// <summary>
		/// Logs each node that fires (Log.Debug).
		/// </summary>
		public ChainTimer ConfigDebug(bool debug)
		{
			this.debug = debug;
			return this;
		}

		/// <summary>
		/// When the chain enters a period late (on Start, or after the clock jumped), true skips the
		/// nodes already past; false fires each of them once, at once and in order.
		/// </summary>
		public ChainTimer ConfigSkipNode(bool skip)
		{
			this.skipNode = skip;
			return this;
		}

		public ChainTimer AddNode(int offsetSeconds, int state)
		{
			this.nodes.Add((offsetSeconds, state));
			return this;
		}

		public ChainTimer SetHandler(Action<ChainTimer> handler)
		{
			this.handler = handler;
			return this;
		}

		/// <summary>
		/// Starts (or restarts) at the current period.
		/// </summary>
		public void Start()
		{
			TimerComponent.Remove(this.timerId);
			this.timerId = 0;
			if (this.disposed || this.nodes.Count == 0)
			{
				return;
			}
			CalendarPeriodHelper.ValidateStartTime(DateMgr.Game, this.startTime, this.unit);
			CalendarPeriodHelper.ValidatePeriodEndTime(this.GetNodeTime(0, this.nodes.Count - 1), this.GetPeriodStart(1), this.unit, this.Name);
			this.Enter(0);
		}

		public void Dispose()
		{
			this.disposed = true;
			TimerComponent.Remove(this.timerId);
			this.timerId = 0;
			this.handler = null;
		}

		private long GetPeriodStart(int k)
		{
			return CalendarPeriodHelper.GetOffsetTime(DateMgr.Game, this.startTime, k, this.unit, this.interval);
		}

		private long GetNodeTime(int k, int i)
		{
			return this.GetPeriodStart(k) + this.nodes[i].offset;
		}

		// Enters period k, or the current period if that is later.
		private void Enter(int k)
		{
			this.period = Math.Max(k, CalendarPeriodHelper.GetPeriods(DateMgr.Game, this.startTime, this.interval, this.unit));
			this.index = 0;
			if (this.skipNode)
			{
				long now = DateMgr.Game.Now;
				while (this.index < this.nodes.Count && this.GetNodeTime(this.period, this.index) < now)
				{
					this.index++;
				}
				if (this.index == this.nodes.Count)
				{
					this.period++;
					this.index = 0;
				}
			}
			this.timerId = TimerComponent.Add(this.GetNodeTime(this.period, this.index) * 1000, this.Fire);
		}

		private void Fire()
		{
			this.timerId = 0;
			// A node late by a whole period (the clock jumped) is dropped: re-enter the current period.
			if (DateMgr.Game.Now >= this.GetNodeTime(this.period + 1, this.index))
			{
				this.Enter(this.period + 1);
				return;
			}
			this.State = this.nodes[this.index].state;
			if (this.debug)
			{
				Log.Debug($"ChainTimer {this.Name}: period {this.period} node {this.index} state {this.State}");
			}
			this.index++;
			try
			{
				this.handler?.Invoke(this);
			}
			catch (Exception e)
			{
				Log.Error($"ChainTimer {this.Name}: {e}");
			}
			// The handler may have disposed or restarted the timer.
			if (this.disposed || this.timerId != 0)
			{
				return;
			}
			if (this.index < this.nodes.Count)
			{
				this.timerId = TimerComponent.Add(this.GetNodeTime(this.period, this.index) * 1000, this.Fire);
			}
			else
			{
				this.Enter(this.period + 1);
			}
		}
	}
}
