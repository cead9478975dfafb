namespace ETModel
{
	/// <summary>
	/// Runs tick every intervalSeconds on the game thread until disposed; exceptions are logged.
	/// </summary>
	public class Scanner
	{
		private string name;
		private int interval;
		private Action tick;
		private long timerId;
		private bool disposed;

		public static Scanner Start(int intervalSeconds, Action tick, string name)
		{
			Scanner scanner = new Scanner { name = name, interval = intervalSeconds, tick = tick };
			scanner.Arm();
			return scanner;
		}

		private void Arm()
		{
			this.timerId = TimerComponent.Add(DateMgr.Game.NowMs + this.interval * 1000L, this.Tick);
		}

		private void Tick()
		{
			this.timerId = 0;
			try
			{
				this.tick();
			}
			catch (Exception e)
			{
				Log.Error($"Scanner {this.name}: {e}");
			}
			// The tick may have disposed this scanner.
			if (!this.disposed)
			{
				this.Arm();
			}
		}

		public void Dispose()
		{
			this.disposed = true;
			TimerComponent.Remove(this.timerId);
			this.timerId = 0;
		}
	}
}
