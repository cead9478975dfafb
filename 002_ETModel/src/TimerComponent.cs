namespace ETModel
{
	/// <summary>
	/// The game-thread timer queue. Deadlines are unix milliseconds of the game clock
	/// (DateMgr.Game.NowMs); Update, called from the main loop, runs the due callbacks on its thread.
	/// </summary>
	public static class TimerComponent
	{
		private static readonly SortedSet<(long time, long id)> queue = new();
		private static readonly Dictionary<long, (long time, Action action)> timers = new();
		private static long lastId;

		public static long Add(long tillMs, Action action)
		{
			long id = ++lastId;
			timers.Add(id, (tillMs, action));
			queue.Add((tillMs, id));
			return id;
		}

		public static bool Remove(long id)
		{
			if (!timers.Remove(id, out var timer))
			{
				return false;
			}
			queue.Remove((timer.time, id));
			return true;
		}

		public static void Update()
		{
			long now = DateMgr.Game.NowMs;
			// Callbacks may add or remove timers; a timer they add that is already due runs in this pass.
			while (queue.Count > 0)
			{
				var first = queue.Min;
				if (first.time > now)
				{
					break;
				}
				queue.Remove(first);
				timers.Remove(first.id, out var timer);
				try
				{
					timer.action();
				}
				catch (Exception e)
				{
					Log.Error(e);
				}
			}
		}
	}
}
