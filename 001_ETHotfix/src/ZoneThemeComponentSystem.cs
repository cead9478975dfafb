using ETModel;

namespace ETHotfix
{
	[ObjectSystem]
	public class ZoneThemeComponentAwakeSystem : AwakeSystem<ZoneThemeComponent>
	{
		public override void Awake(ZoneThemeComponent self)
		{
			ZoneThemeComponentSystem.LoadAsync(self).Coroutine();
		}
	}

	public static class ZoneThemeComponentSystem
	{
		/// <summary>
		/// One handler per ThemeActivityConfig row whose kind names a ZoneHandler class; once their
		/// modules are loaded from Redis their time windows start. Handlers of an earlier load are
		/// disposed first.
		/// </summary>
		public static async ETTask LoadAsync(ZoneThemeComponent self)
		{
			foreach (IZoneThemeHandler old in self.Handlers.Values.Where(h => h.Scheduler != null))
			{
				old.Dispose();
			}
			self.Handlers.Clear();
			self.Modules.Clear();
			foreach (ThemeActivityConfig activity in ThemeActivityConfigCategory.Instance.Values)
			{
				ThemePoolConfig config = ThemePoolConfigCategory.Instance.Get(activity.ThemeId);
				if (string.IsNullOrEmpty(config?.ZoneHandler))
				{
					continue;
				}
				Type type = Type.GetType("ETHotfix." + config.ZoneHandler);
				if (type == null || !typeof(AZoneThemeHandler).IsAssignableFrom(type))
				{
					Log.Error($"activity {activity.Id}: no zone handler {config.ZoneHandler}");
					continue;
				}
				var handler = (AZoneThemeHandler)Activator.CreateInstance(type);
				handler.Initialize(self, activity, config);
				self.Handlers.Add(activity.Id, handler);
			}
			AZoneThemeHandler[] handlers = self.Handlers.Values.Cast<AZoneThemeHandler>().ToArray();
			foreach (AZoneThemeHandler handler in handlers)
			{
				await handler.LoadAsync();
			}
			// A later load may have replaced these handlers meanwhile.
			if (self.IsDisposed || handlers.Any(h => !self.Handlers.ContainsValue(h)))
			{
				return;
			}
			foreach (AZoneThemeHandler handler in handlers)
			{
				handler.Start(true);
			}
		}

		/// <summary>
		/// The module named name, made when first asked for.
		/// </summary>
		public static T GetModule<T>(this ZoneThemeComponent self, string name) where T : ThemeModule, new()
		{
			if (!self.Modules.TryGetValue(name, out ThemeModule module))
			{
				self.Modules[name] = module = new T();
			}
			return (T)module;
		}
	}
}
