/*
 * Main runs everything on one polling thread: Start builds the scene, each loop turn calls Update
 * and sleeps 1 ms, and once either stop handler sets the flag the loop ends and Stop disposes the
 * scene and closes Redis. Start adds this assembly to the event system and loads commands and
 * config tables before adding components, and it connects Redis before building the scene.
 * Components are picked by testing App.AppType against role flags, so one process may hold the
 * components of several roles.
 */
using System.Runtime.InteropServices;

namespace ETModel
{
	/// <summary>
	/// The start: options, the game thread, the registered assembly, Redis and the components of
	/// each role in App.AppType, then the main loop until Ctrl+C or SIGTERM.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Volatile because the Ctrl+C and SIGTERM handlers set it from other threads while the
		/// loop reads it.
		/// </summary>
		private static volatile bool stopping;

		public static void Main(string[] args)
		{
			App.Parse(args);
			Start();
			Console.CancelKeyPress += (_, e) =>
			{
				// Cancelling the default termination lets the loop end normally, so Stop runs.
				e.Cancel = true;
				stopping = true;
			};
			// Disposed when Main returns, which keeps the SIGTERM registration alive for the whole
			// loop.
			using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c =>
			{
				c.Cancel = true;
				stopping = true;
			});

			while (!stopping)
			{
				Update();
				Thread.Sleep(1);
			}
			Stop();
		}

		public static void Start()
		{
			OneThreadSynchronizationContext.Instance.Install();
			// Must come before the network components: MessageDispatcher finds message and handler
			// types through Game.EventSystem.GetTypes.
			Game.EventSystem.Add(typeof(Program).Assembly);
			InnerCommand.Load();
			ACategory.LoadAll();
			Redis.Connect(App.Redis);

			Game.Scene = new Entity();
			Game.Scene.AddComponent<NetworkComponent, string>(App.InnerAddress);
			Game.Scene.AddComponent<HttpComponent>();
			if (App.AppType.Is(AppType.Manager | AppType.Admin | AppType.Game))
			{
				Game.Scene.AddComponent<ServerStateComponent>();
			}
			if (App.AppType.Is(AppType.Manager))
			{
				Game.Scene.AddComponent<ManagerServerComponent>();
				Game.Scene.AddComponent<WhiteListComponent>();
				Game.Scene.AddComponent<WordFilterComponent>();
				Game.Scene.AddComponent<DistAliasComponent>();
			}
			if (App.AppType.Is(AppType.Admin))
			{
				Game.Scene.AddComponent<AdminComponent>();
			}
			if (App.AppType.Is(AppType.Manager | AppType.Admin))
			{
				Game.Scene.AddComponent<WebAdminComponent>();
			}
			if (App.AppType.Is(AppType.Login))
			{
				Game.Scene.AddComponent<LoginServerComponent>();
			}
			if (App.AppType.Is(AppType.AreaServer))
			{
				Game.Scene.AddComponent<AreaFigureComponent>();
			}
			if (App.AppType.Is(AppType.CenterServer))
			{
				Game.Scene.AddComponent<ZoneDailyBossComponent>();
				Game.Scene.AddComponent<ZoneDanComponent>();
				Game.Scene.AddComponent<ZoneCupComponent>();
				Game.Scene.AddComponent<ZoneDestinyArenaComponent>();
				Game.Scene.AddComponent<ZoneDestinyArenaCupComponent>();
				Game.Scene.AddComponent<ZoneDiceMapMatchComponent>();
				Game.Scene.AddComponent<ZoneGodRegionComponent>();
				Game.Scene.AddComponent<ZoneLegionWarComponent>();
				Game.Scene.AddComponent<ZoneThemeComponent>();
			}
			if (App.AppType.Is(AppType.Game))
			{
				Game.Scene.AddComponent<PlayerComponent>();
				Game.Scene.AddComponent<ETHotfix.BattleMgr>();
				Game.Scene.AddComponent<PowerComponent>();
				Game.Scene.AddComponent<PushNotificationComponent>();
				Game.Scene.AddComponent<RankComponent>();
				Game.Scene.AddComponent<GameWorld>();
				Game.Scene.AddComponent<ZodiacHelper>();
				Game.Scene.AddComponent<LevelHelper>();
				Game.Scene.AddComponent<ThemeComponent>();
				Game.Scene.AddComponent<CupMatchComponent>();
				Game.Scene.AddComponent<DestinyArenaCupMatchComponent>();
				Game.Scene.AddComponent<WildRoarComponent>();
				Game.Scene.AddComponent<CastlePeakComponent>();
				Game.Scene.AddComponent<LegionComponent>();
				Game.Scene.AddComponent<MailComponent>();
				Game.Scene.AddComponent<WandengComponent>();
				Game.Scene.AddComponent<NetworkOuterComponent, string>(App.OuterAddress);
			}
			ScheduleHourly();
			Log.Info($"{App.AppType} {App.AppId} started, inner {Game.Scene.GetComponent<NetworkComponent>().ListenEndPoint}, http {string.Join(" ", App.HttpUrls)}");
		}

		/// <summary>
		/// One turn of the game thread: posted continuations, update systems, due timers.
		/// </summary>
		public static void Update()
		{
			OneThreadSynchronizationContext.Instance.Update();
			Game.EventSystem.Update();
			TimerComponent.Update();
		}

		/// <summary>
		/// Raises the "Hourly" event with (now, hour of the day) at the start of every hour.
		/// </summary>
		private static void ScheduleHourly()
		{
			// With Now in seconds, as the division by 3600 takes it, 7265 gives (2 + 1) × 3600 =
			// 10800, and exactly 7200 also gives 10800, the following boundary.
			long next = (DateMgr.Game.Now / 3600 + 1) * 3600;
			TimerComponent.Add(next * 1000, () =>
			{
				// Re-armed before raising the event, so an exception from a handler cannot end the
				// hourly chain.
				ScheduleHourly();
				// Handlers get the boundary time, not the moment the timer fired.
				Game.EventSystem.Run("Hourly", next, DateMgr.Game.GetDate(next).Hour);
			});
		}

		public static void Stop()
		{
			Game.Scene?.Dispose();
			Game.Scene = null;
			Redis.Close();
			Log.Info("stopped");
		}
	}
}
