using ETModel;

namespace ETHotfix
{
	[ObjectSystem]
	public class ThemeComponentAwakeSystem : AwakeSystem<ThemeComponent>
	{
		public override void Awake(ThemeComponent self)
		{
			self.Awake();
		}
	}

	[ObjectSystem]
	public class ThemeComponentUpdateSystem : UpdateSystem<ThemeComponent>
	{
		public override void Update(ThemeComponent self)
		{
			self.Update();
		}
	}

	/// <summary>
	/// At the start of a game day the online roles step their themes.
	/// </summary>
	[Event("Hourly")]
	public class Event_ThemeDayStep : AEvent<long, int>
	{
		public override void Run(long now, int hour)
		{
			if (hour == 0 && ThemeComponent.Instance != null)
			{
				PlayerComponent.Instance?.BroadcastAction(role =>
				{
					ThemeComponent.Instance.Refresh(role);
					role.SaveAsync().Coroutine();
				}, nameof(Event_ThemeDayStep));
			}
		}
	}

	public static class ThemeComponentSystem
	{
		/// <summary>
		/// One handler per ThemeActivityConfig row, of the class its kind names; the progress of an
		/// activity's ProgTask is added to the roles' themes; the windows start once the shared
		/// modules are loaded.
		/// </summary>
		public static void Awake(this ThemeComponent self)
		{
			foreach (ThemeActivityConfig activity in ThemeActivityConfigCategory.Instance.Values)
			{
				ThemePoolConfig config = ThemePoolConfigCategory.Instance.Get(activity.ThemeId);
				Type type = config == null ? null : Type.GetType("ETHotfix." + config.Handler);
				if (type == null || !typeof(AThemeHandler).IsAssignableFrom(type))
				{
					Log.Error($"activity {activity.Id}: no handler for theme type {activity.ThemeId}");
					continue;
				}
				var handler = (AThemeHandler)Activator.CreateInstance(type);
				self.Handlers.Add(activity.Id, handler);
				handler.Initialize(activity, config);
			}
			self.Register((role, taskId, value, taskArg) => AddProgress(self, role, taskId, value));
			self.StartAsync().Coroutine();
		}

		private static async ETTask StartAsync(this ThemeComponent self)
		{
			foreach (ThemeModule module in self.Modules.Values.ToArray())
			{
				await module.LoadAsync();
			}
			if (self.IsDisposed)
			{
				return;
			}
			foreach (AThemeHandler handler in self.Handlers.Values)
			{
				handler.Schedule();
			}
		}

		/// <summary>
		/// Tells online roles the Rush progress that changed, and writes changed module records.
		/// </summary>
		public static void Update(this ThemeComponent self)
		{
			foreach (ThemeModule module in self.Modules.Values)
			{
				(module as ThemeRushModule)?.Update();
				module.SaveAsync().Coroutine();
			}
		}

		public static void Register(this ThemeComponent self, Action<Role, int, int, int> onTaskFinish)
		{
			self.TaskListeners.Add(onTaskFinish);
		}

		/// <summary>
		/// The module named name, made when first asked for.
		/// </summary>
		public static T GetModule<T>(this ThemeComponent self, string name) where T : ThemeModule, new()
		{
			if (!self.Modules.TryGetValue(name, out ThemeModule module))
			{
				self.Modules[name] = module = new T();
			}
			return (T)module;
		}

		/// <summary>
		/// Brings each of the role's themes in step with its activity (AThemeHandler.Refresh).
		/// </summary>
		public static void Refresh(this ThemeComponent self, Role role)
		{
			foreach (AThemeHandler handler in self.Handlers.Values)
			{
				handler.Refresh(role);
			}
		}

		/// <summary>
		/// Progress of task taskId is progress of each open theme whose activity counts that task;
		/// for a Rush activity it is server-wide progress too.
		/// </summary>
		private static void AddProgress(ThemeComponent self, Role role, int taskId, int value)
		{
			foreach (AThemeHandler handler in self.Handlers.Values)
			{
				Theme theme = handler.Activity.ProgTask == taskId ? role.GetTheme(handler.Index) : null;
				if (theme == null || !theme.IsOpening()) continue;
				theme.ProgValue += value;
				if (handler is Theme_Rush) self.GetModule<ThemeRushModule>("ThemeRush").AddProgress(theme, value);
			}
		}
	}

	public static class ThemeModuleSystem
	{
		/// <summary>
		/// The record of the handler's run now open (found, or new) becomes the module's working
		/// record for the handler's id.
		/// </summary>
		public static void Start<T>(ZoneThemeModule<T> module, AThemeHandler handler) where T : ThemeModuleData
		{
			module.Workings[handler.ID] = module.GetValue(handler.ID, handler.StartTime)
				?? (T)module.New(ThemeModuleData.GetIndex(handler.ID, handler.StartTime), new DData());
		}

		public static void Stop<T>(ZoneThemeModule<T> module, AThemeHandler handler) where T : ThemeModuleData
		{
			module.Workings.Remove(handler.ID);
		}
	}
}
