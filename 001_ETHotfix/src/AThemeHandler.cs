using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// The game-side handler of one configured activity (Activity, a ThemeActivityConfig row) of
	/// a kind (Config, a ThemePoolConfig row). Its window opens and closes the activity; Refresh
	/// keeps each role's theme in step with it.
	/// </summary>
	public abstract class AThemeHandler : IThemeHandler
	{
		public ThemePoolConfig Config { get; private set; }

		public ThemeActivityConfig Activity { get; private set; }

		public void Initialize(ThemeActivityConfig activity, ThemePoolConfig config)
		{
			ID = activity.Id;
			Name = activity.Name;
			Index = activity.Id.ToString();
			ThemeId = config.Id;
			Activity = activity;
			Config = config;
			OnInitialized();
		}

		/// <summary>
		/// Starts the activity's time window; when it opens or closes the online roles are refreshed.
		/// </summary>
		public void Schedule()
		{
			Scheduler = new TimeScheduler(Name, Activity.StartTime, Activity.EndTime, s =>
			{
				OnStart(s);
				RefreshOnline();
			}, s =>
			{
				OnStop(s);
				RefreshOnline();
			}, Activity.Interval);
		}

		private void RefreshOnline()
		{
			PlayerComponent.Instance?.BroadcastAction(role =>
			{
				Refresh(role);
				role.SaveAsync().Coroutine();
			}, Name);
		}

		/// <summary>
		/// A theme of a run that has ended is settled (DoExpiredBonus) and dropped; a role meeting
		/// the open activity gets a new theme (OnOpen); a theme not stepped on this game day is
		/// stepped (OnStep) and its daily tasks start again. Then shared progress is copied in.
		/// Before the window is set (modules still loading at start) the role is left as it is.
		/// </summary>
		public void Refresh(Role role)
		{
			if (Scheduler == null)
			{
				return;
			}
			long now = DateMgr.Game.Now;
			long today = DateMgr.Game.GetDayStartTime();
			Theme theme = role.GetTheme(Index);
			if (theme != null && (theme.EndTime <= now || theme.StartTime != StartTime))
			{
				DoExpiredBonus(role, theme);
				role.Themes.Remove(Index);
				theme = null;
			}
			if (theme == null)
			{
				if (!IsOpening())
				{
					return;
				}
				theme = (Theme)role.Themes.New(Index, new DData("id", ID, "type", ThemeId, "start", StartTime, "end", EndTime, "step", today));
				OnOpen(role, theme);
			}
			else if (theme.StepDay < today)
			{
				theme.StepDay = today;
				OnStep(role, theme);
				theme.ResetDailyTasks();
			}
			SyncModule(role);
		}

		protected virtual void OnInitialized()
		{
		}

		protected virtual void OnStart(TimeScheduler scheduler)
		{
		}

		protected virtual void OnStop(TimeScheduler scheduler)
		{
		}

		protected virtual void OnOpen(Role role, Theme theme)
		{
		}

		protected virtual void OnStep(Role role, Theme theme)
		{
		}

		protected virtual void SyncModule(Role role)
		{
		}

		/// <summary>
		/// Settles the role's theme at the end of its run.
		/// </summary>
		protected virtual void DoExpiredBonus(Role role, Theme theme, bool expired = true)
		{
		}
	}
}
