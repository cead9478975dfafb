using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// The center-side handler of one configured activity (Activity, a ThemeActivityConfig row) of
	/// a kind (Config, the ThemePoolConfig row that names it as ZoneHandler). It works while its
	/// time window is open.
	/// </summary>
	public abstract class AZoneThemeHandler : IZoneThemeHandler
	{
		private bool working;

		public ThemePoolConfig Config { get; private set; }

		public ThemeActivityConfig Activity { get; private set; }

		public override bool IsWorking => working;

		/// <summary>
		/// The title of the activity's reward mails.
		/// </summary>
		protected string MailTitle => Mail.Localize("Mail_ActivityRankTitle", Name);

		public void Initialize(ZoneThemeComponent component, ThemeActivityConfig activity, ThemePoolConfig config)
		{
			ID = activity.Id;
			Name = activity.Name;
			Index = activity.Id.ToString();
			ThemeId = config.Id;
			Activity = activity;
			Config = config;
			OnInitialized(component);
		}

		protected virtual void OnInitialized(ZoneThemeComponent component)
		{
		}

		public override bool IsOpening()
		{
			long now = DateMgr.Game.Now;
			return Scheduler != null && Scheduler.StartTime >= 0 && now >= StartTime && now < EndTime;
		}

		/// <summary>
		/// Starts the activity's time window: a run works from its start to its end.
		/// </summary>
		public override void Start(bool runInitEvent)
		{
			Scheduler?.Dispose();
			Scheduler = new TimeScheduler(Name, Activity.StartTime, Activity.EndTime, s => StartWork(), s => working = false, Activity.Interval);
			OnScheduled(runInitEvent);
		}

		/// <summary>
		/// With runInitEvent a window already open starts working at once, before the scheduler's
		/// first check.
		/// </summary>
		protected virtual void OnScheduled(bool runInitEvent)
		{
			if (runInitEvent && IsOpening())
			{
				StartWork();
			}
		}

		private void StartWork()
		{
			if (working)
			{
				return;
			}
			working = true;
			OnStart();
		}

		protected virtual void OnStart()
		{
		}
	}

	/// <summary>
	/// A center handler whose runs keep their records in the shared module named ModuleName; the
	/// record of a run (ID, StartTime) is made when the run starts working, and saved with the
	/// module's next SaveAsync.
	/// </summary>
	public abstract class AZoneThemeModuleHandler<T> : AZoneThemeHandler where T : ThemeModule, new()
	{
		protected abstract string ModuleName { get; }

		public T Module { get; private set; }

		protected override void OnInitialized(ZoneThemeComponent component)
		{
			Module = component.GetModule<T>(ModuleName);
		}

		public override async ETTask LoadAsync()
		{
			await Module.LoadAsync();
		}

		protected override void OnStart()
		{
			string index = ThemeModuleData.GetIndex(ID, StartTime);
			if (Module.Get(index) == null)
			{
				Module.New(index, new DData());
			}
			OnStartModule();
		}

		protected virtual void OnStartModule()
		{
		}
	}
}
