namespace ETModel
{
	/// <summary>
	/// The game server's activities: one handler per configured activity by activity id, the
	/// modules they share by name, and the listeners of role task progress.
	/// </summary>
	public class ThemeComponent : SingleComponent<ThemeComponent>
	{
		public Dictionary<int, IThemeHandler> Handlers = new Dictionary<int, IThemeHandler>();
		public Dictionary<string, ThemeModule> Modules = new Dictionary<string, ThemeModule>();
		public List<Action<Role, int, int, int>> TaskListeners = new List<Action<Role, int, int, int>>();

		/// <summary>
		/// Null both when id is missing and when its handler is not a T.
		/// </summary>
		public T GetHandler<T>(int id) where T : IThemeHandler
		{
			return Handlers.TryGetValue(id, out IThemeHandler handler) ? handler as T : null;
		}

		/// <summary>
		/// Tells each listener that the role's task taskId went up by value; taskArg qualifies it.
		/// </summary>
		public void OnTaskProgress(Role role, int taskId, int value, int taskArg)
		{
			foreach (var listener in TaskListeners.ToArray())
			{
				listener(role, taskId, value, taskArg);
			}
		}

		/// <summary>
		/// Puts the role's score on the activity's ranking of rankDate, the sorted set
		/// rank:{theme id}:{rankDate}; a lower score than the role's is ignored.
		/// </summary>
		public void TryInsertRank(Role role, Theme theme, long score, int rankDate)
		{
			Redis.USER.SortedSetAddGreaterAsync(RedisConst.GenerateKey("rank", $"{theme.ID}:{rankDate}"), role.Guid, score).Coroutine();
		}

		protected override void OnDisposed()
		{
			foreach (IThemeHandler handler in Handlers.Values)
			{
				handler.Dispose();
			}
			Handlers.Clear();
			base.OnDisposed();
		}
	}

	/// <summary>
	/// One configured activity on the game server; Scheduler is its time window.
	/// </summary>
	public abstract class IThemeHandler
	{
		public int ID { get; protected set; }
		public string Name { get; protected set; }
		public string Index { get; protected set; }
		public int ThemeId { get; protected set; }
		public TimeScheduler Scheduler;

		/// <summary>
		/// 0 while the window is unset.
		/// </summary>
		public long StartTime => Scheduler != null && Scheduler.StartTime >= 0 ? Scheduler.StartTime : 0;
		public long EndTime => Scheduler?.EndTime ?? 0;

		public bool IsOpening()
		{
			long now = DateMgr.Game.Now;
			return Scheduler != null && Scheduler.StartTime >= 0 && now >= StartTime && now < EndTime;
		}

		public void Dispose()
		{
			Scheduler?.Dispose();
			OnDispose();
		}

		protected virtual void OnDispose()
		{
		}
	}
}
