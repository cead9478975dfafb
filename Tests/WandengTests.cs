using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 万灯演武 (activity 2630) played over game client connections on the one AllServer program,
	/// which is game server, legion home server and center server at once. Each test runs in a
	/// past week of the activity (the clock moved back): its roles are stored with a hero (2632)
	/// and a planet (2631) in teams 2004 and 2007, join a legion of their own on the week's Monday
	/// and meet Tuesday's roster at the day start; the test starts on Tuesday at 01:00.
	/// </summary>
	[Collection("Program")]
	public class WandengTests
	{
		private const int Activity = 2630;

		private readonly ProgramFixture fixture;

		public WandengTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		internal class Ctx
		{
			public string Legion;
			public string[] Guids;
			public Session[] Sessions;
			public long Start;
			public long Day;

			public Role Role(int i) => PlayerComponent.Instance.Get(RadixHelper.UID(Guids[i])).Role;

			public ETTask<DData> Command(int i, ushort msgId, DData args = null) => ProgramFixture.Command(Sessions[i], msgId, args ?? new DData());
		}

		/// <summary>
		/// A guid made on this server (app id 1).
		/// </summary>
		internal static string NewGuid() => RadixHelper.Guid((1L << 47) | (0x57D0L << 32) | Random.Shared.NextInt64(1L << 32));

		internal static ZTheme_Wandeng Zone => ZoneThemeComponent.Instance.GetHandler<ZTheme_Wandeng>(Activity);

		private static void MoveTo(long time) => DateMgr.Game.Offset += time - DateMgr.Game.Now;

		internal static async ETTask Until(Func<bool> done)
		{
			for (int i = 0; i < 500 && !done(); i++)
			{
				await Task.Delay(20);
			}
			Assert.True(done());
		}

		/// <summary>
		/// The activity's windows computed again for the clock: the game handler's and a new center
		/// handler's (loaded from Redis).
		/// </summary>
		private static async ETTask Reschedule()
		{
			ThemeComponent.Instance.Handlers[Activity].Scheduler.Reset();
			await ZoneThemeComponentSystem.LoadAsync(ZoneThemeComponent.Instance);
			await Task.Delay(50);
		}

		/// <summary>
		/// The legion component added again as the start adds it, until it has loaded the legion.
		/// </summary>
		internal static async ETTask RestartLegions(string legion)
		{
			LegionComponent.Instance.Dispose();
			Game.Scene.AddComponent<LegionComponent>();
			await Until(() => LegionComponent.Instance.GetLegion(legion) != null);
		}

		private Task Run(int count, int members, Func<Ctx, ETTask> test) => Run(this.fixture, count, members, test);

		internal static async Task Run(ProgramFixture fixture, int count, int members, Func<Ctx, ETTask> test)
		{
			var ctx = new Ctx { Legion = NewGuid(), Guids = Enumerable.Range(0, count).Select(_ => NewGuid()).ToArray(), Sessions = new Session[count] };
			try
			{
				await fixture.Run(async () =>
				{
					try
					{
						ctx.Start = Zone.StartTime - 14 * 86400;
						ctx.Day = ctx.Start + 86400;
						MoveTo(ctx.Start + 3600);
						await Reschedule();
						for (int i = 0; i < count; i++)
						{
							Role stored = await Role.LoadAsync(ctx.Guids[i]);
							stored.UnitContainer.New("1", new DData("id", 2632));
							stored.UnitContainer.New("2", new DData("id", 2631));
							foreach (string no in new[] { "2004", "2007" })
							{
								stored.Teams.New(no, new DData("l", new DData("101", 1L, "10000", 2L)));
							}
							stored.SetMaxPower(1200);
							stored.Profile.SetString("name", "p" + i);
							stored.SetUnlock(64, true);
							await stored.SaveAsync();
							ctx.Sessions[i] = await fixture.Login(ctx.Guids[i]);
						}
						Legion legion = await Legion.LoadAsync(ctx.Legion);
						legion.Profile.Name = "Lanterns";
						for (int i = 0; i < members; i++)
						{
							legion.Join(ctx.Role(i));
							await ctx.Role(i).SaveAsync();
						}
						await legion.SaveAsync();
						MoveTo(ctx.Day + 5);
						Game.EventSystem.Run("Hourly", DateMgr.Game.Now, 0);
						await Until(() => Zone.Module.GetValue(Activity, ctx.Start)?.GetLedgerState().QueryData("days")?.QueryData(ctx.Day.ToString())?.QueryData("legions")?.QueryData(ctx.Legion)?.QueryBoolean("snapshotTaken") == true || members == 0);
						MoveTo(ctx.Day + 3600);
						await test(ctx);
					}
					finally
					{
						foreach (Session session in ctx.Sessions.Where(s => s != null))
						{
							Game.Scene.GetComponent<NetworkComponent>().Remove(session.InstanceId);
						}
						// The week's center handler stops (a scan under way ends) before its record
						// and the deliveries to it go.
						Zone?.Dispose();
						await Task.Delay(100);
						LegionComponent.Instance.Legions.Remove(ctx.Legion);
						WandengGameData data = WandengComponent.Instance.Data;
						foreach (string key in data.Delivery.Values.Keys.Where(k => k.Contains(":" + ctx.Start + ":")).ToArray())
						{
							data.Delivery.Values.Remove(key);
							data.Delivery.Pending.Remove(key);
							await Redis.USER.SafeRemoveHashAsync(data.Delivery.HashKey, key);
						}
						// The week's record, and the next week's when the clock went past its end.
						await Redis.USER.RemoveMultiHashAsync("Wandeng", new[] { ThemeModuleData.GetIndex(Activity, ctx.Start), ThemeModuleData.GetIndex(Activity, ctx.Start + 7 * 86400) });
						DateMgr.Game.Offset = 0;
						await Reschedule();
					}
				});
			}
			finally
			{
				foreach (string guid in ctx.Guids)
				{
					ProgramFixture.DeleteKeys($"{guid}:*");
				}
				ProgramFixture.DeleteKeys($"legion:{ctx.Legion}:*");
				using var redis = StackExchange.Redis.ConnectionMultiplexer.Connect("127.0.0.1:6379");
				redis.GetDatabase().HashDelete($"WandengGame:{App.DistId}:departures", ctx.Guids.Select(g => (StackExchange.Redis.RedisValue)g).ToArray());
			}
		}

		private static string Err(DData reply) => reply.QueryString("err");

		/// <summary>
		/// Plays and settles a battle: the trial of level 1, or the guard of slot 0 seen in info.
		/// </summary>
		internal static async ETTask<DData> PlayAndBalance(Ctx ctx, int i, string mode)
		{
			DData args = new DData("mode", mode, "level", 1, "slot", 0);
			if (mode == "guard")
			{
				DData info = await ctx.Command(i, 1830);
				args.SetString("version", info.QueryData("state").QueryData("guards").QueryData("0").QueryString("version"));
			}
			DData battle = await ctx.Command(i, 1832, args);
			Assert.True(battle.QueryData("result").QueryBoolean("iswin"), battle.ToString());
			return await ctx.Command(i, 1833, new DData("battleId", battle.QueryString("battleId")));
		}

		[Fact]
		public Task TwoMembersPlayTheWeekThroughToTheirRankMails() => Run(2, 2, async ctx =>
		{
			// The day start stepped the roles' runs: the day's state and the trial teams.
			Assert.Equal(ctx.Day, ((Wandeng)ctx.Role(0).GetThemeByType(263)).State.QueryLong("day"));
			Assert.NotNull(ctx.Role(0).GetTeam(2006));
			for (int i = 0; i < 2; i++)
			{
				DData panel = await ctx.Command(i, 1830);
				Assert.Equal(3, panel.QueryData("state").QueryData("guards").Count);
				Assert.True((await ctx.Command(i, 1831, new DData("confirm", true, "id", Activity, "start", ctx.Start))).QueryData("state").QueryBoolean("confirmed"));
				DData trial = await PlayAndBalance(ctx, i, "trial");
				Assert.Equal(1, trial.QueryInt("highest"));
				DData guard = await PlayAndBalance(ctx, i, "guard");
				Assert.True(guard.QueryData("guard").QueryBoolean("contributionAdded"), guard.ToString());
				Assert.Equal(10, guard.QueryData("bonus").QueryInt("1142"));
				Assert.Equal(10, ctx.Role(i).GetItemNum(1142));
			}
			// A client still on the week before is refused.
			Assert.Equal(ErrType.Activity_Over, Err(await ctx.Command(0, 1831, new DData("confirm", true, "id", Activity, "start", ctx.Start - 7 * 86400))));

			DData daily = (await ctx.Command(0, 1830)).QueryData("daily");
			Assert.Equal(20, daily.QueryData("legion").QueryInt("total"));
			DData players = await ctx.Command(1, 1836, new DData("kind", "player"));
			Assert.Equal(new[] { ctx.Guids[0], ctx.Guids[1] }, players.QueryDataArray("entries").Select(e => e.QueryString("guid")));
			Assert.Equal(2, players.QueryData("self").QueryInt("rank"));
			Assert.Equal("p1", players.QueryData("self").QueryString("name"));
			DData legions = await ctx.Command(1, 1836, new DData("kind", "legion"));
			Assert.Equal("Lanterns", legions.QueryDataArray("entries")[0].QueryString("name"));
			Assert.Equal(2, legions.QueryDataArray("entries")[0].QueryInt("score"));

			// After the cutoff the day is sealed: each contributor claims its box once.
			Assert.NotNull(Err(await ctx.Command(0, 1835, new DData("day", ctx.Day))));
			MoveTo(ctx.Day + 72000 + 5);
			await Until(() => WandengDailyLedger.GetDay(Zone.Module.GetValue(Activity, ctx.Start), ctx.Day)?.QueryBoolean("frozen") == true);
			DData box = await ctx.Command(0, 1835, new DData("day", ctx.Day));
			Assert.True(box.QueryBoolean("accepted"), box.ToString());
			Assert.Equal(2, box.QueryInt("quality"));
			long items = ctx.Role(0).GetItemNum(1143) + ctx.Role(0).GetItemNum(1401);
			Assert.True(items > 0);
			Assert.Equal(box.ToString(), (await ctx.Command(0, 1835, new DData("day", ctx.Day))).ToString());
			Assert.Equal(items, ctx.Role(0).GetItemNum(1143) + ctx.Role(0).GetItemNum(1401));

			// At the week's end the run is closed (its teams dropped), the ranks lock and each
			// ranked role is mailed its rewards.
			MoveTo(ctx.Start + 7 * 86400 + 5);
			await Until(() => Zone.Module.GetValue(Activity, ctx.Start).GetRankState().QueryData("rewardSent")?.Count == 4);
			Assert.Equal(new[] { "1143x3", "1401x3" }, (await Mails(ctx.Guids[0])).Order());
			Assert.Equal(new[] { "1143x3", "1401x2" }, (await Mails(ctx.Guids[1])).Order());
			Assert.Empty(ctx.Role(0).GetTeam(2004)?.Slots ?? new DData());
		});

		internal static async ETTask<string[]> Mails(string guid)
		{
			return (await Redis.USER.GetHashAllAsync(RedisMailBox.GetHashId(guid, "m"))).Values.Select(v => RepairTests.Attach(DData.RestoreJson(v))).ToArray();
		}

		[Fact]
		public Task AGuardWinAfterARestartAddsToTheDaysRoster() => Run(1, 1, async ctx =>
		{
			await RestartLegions(ctx.Legion);
			DData guard = await PlayAndBalance(ctx, 0, "guard");
			Assert.True(guard.QueryData("guard").QueryBoolean("contributionAdded"), guard.ToString());
		});

		[Fact]
		public Task CommandsNeedTheOpenActivity() => Run(1, 0, async ctx =>
		{
			ctx.Role(0).Themes.Remove(Activity.ToString());
			foreach (ushort msgId in new ushort[] { 1830, 1831, 1832, 1835, 1836 })
			{
				Assert.Equal(ErrType.Activity_Over, Err(await ctx.Command(0, msgId)));
			}
		});

		[Fact]
		public Task BlessingsNeedTheirSlotTheirDayAndTheLevel() => Run(1, 0, async ctx =>
		{
			foreach (int[] refused in new[] { new[] { 11, 0, 0, 0, 0, 0 }, new[] { 21, 0, 0, 0, 0, 0, 0 }, new[] { 0, 0, 0, 41, 0, 0, 0 } })
			{
				Assert.Equal(ErrType.Data_Error, Err(await ctx.Command(0, 1831, new DData("blessings", refused))));
			}
			DData prepared = await ctx.Command(0, 1831, new DData("blessings", new[] { 11, 21, 0, 0, 0, 0, 0 }));
			Assert.Equal(new[] { 11, 21, 0, 0, 0, 0, 0 }, prepared.QueryData("state").QueryIntArray("blessings"));
			// Blessing 11 is a real skill (101); the trial takes it into its round.
			DData battle = await ctx.Command(0, 1832, new DData("mode", "trial", "level", 1));
			Assert.Equal(new[] { 11, 21 }, battle.QueryData("prepared").QueryDataList("rounds")[0].QueryData("battlefills").QueryDataList("blessings").Select(b => b.QueryInt("id")));
		});

		[Fact]
		public Task PlayAndBalanceRefuseWhatDoesNotMatch() => Run(1, 1, async ctx =>
		{
			foreach (DData refused in new[] { new DData("mode", "duel"), new DData("mode", "trial", "level", 2), new DData("mode", "guard", "slot", 3), new DData("mode", "guard", "slot", 0, "version", "stale") })
			{
				Assert.Equal(ErrType.Data_Error, Err(await ctx.Command(0, 1832, refused)));
			}
			DData battle = await ctx.Command(0, 1832, new DData("mode", "trial", "level", 1));
			// An unsettled battle is handed out again whatever is asked.
			Assert.Equal(battle.QueryString("battleId"), (await ctx.Command(0, 1832, new DData("mode", "guard", "slot", 0))).QueryString("battleId"));
			Assert.Equal(ErrType.Data_Error, Err(await ctx.Command(0, 1833)));
			Assert.Equal(ErrType.Data_Error, Err(await ctx.Command(0, 1833, new DData("battleId", "0"))));
			DData receipt = await ctx.Command(0, 1833, new DData("battleId", battle.QueryString("battleId")));
			Assert.True(receipt.QueryBoolean("iswin"));
			Assert.Equal(receipt.ToString(), (await ctx.Command(0, 1833, new DData("battleId", battle.QueryString("battleId")))).ToString());
			Assert.Equal(1, ((Wandeng)ctx.Role(0).GetThemeByType(263)).HighestLevel);
		});

		[Fact]
		public Task AGuardNeedsALegionAndTheDaysWindow() => Run(2, 1, async ctx =>
		{
			Assert.Equal(ErrType.Data_Error, Err(await ctx.Command(1, 1832, new DData("mode", "guard", "slot", 0))));
			DData info = await ctx.Command(0, 1830);
			MoveTo(ctx.Day + 72000);
			string version = info.QueryData("state").QueryData("guards").QueryData("0").QueryString("version");
			Assert.Equal(ErrType.Data_Error, Err(await ctx.Command(0, 1832, new DData("mode", "guard", "slot", 0, "version", version))));
		});

		[Fact]
		public Task LeavingTheLegionCountsTheWinButNotTheContribution() => Run(1, 1, async ctx =>
		{
			DData info = await ctx.Command(0, 1830);
			DData battle = await ctx.Command(0, 1832, new DData("mode", "guard", "slot", 0, "version", info.QueryData("state").QueryData("guards").QueryData("0").QueryString("version")));
			Legion legion = await Legion.LoadAsync(ctx.Legion);
			legion.Leave(ctx.Role(0));
			Assert.True(WandengComponent.Instance.Data.Departures.GetLong(ctx.Guids[0]) > 0);
			DData receipt = await ctx.Command(0, 1833, new DData("battleId", battle.QueryString("battleId")));
			Assert.Equal((false, "no_legion", 1), (receipt.QueryData("guard").QueryBoolean("contributionAdded"), receipt.QueryData("guard").QueryString("reason"), receipt.QueryData("guard").QueryInt("wins")));
			// The center learns of the leave: the day is forfeited.
			await Until(() => WandengDailyLedger.GetRole(Zone.Module.GetValue(Activity, ctx.Start), ctx.Day, ctx.Guids[0])?.QueryBoolean("forfeited") == true);
		});

		[Fact]
		public Task GuardsArePlayersOfTheZoneNearTheTargetPower() => Run(2, 1, async ctx =>
		{
			// Role 1 guards with a team of power 600 (2633, a fighter 3 and the planet), on the
			// power board; role 0's blue guard aims at 1200 x 0.5.
			Role guard = ctx.Role(1);
			guard.UnitContainer.New("3", new DData("id", 2633));
			guard.UnitContainer.New("4", new DData("id", 3));
			((TeamEns)guard.Teams.New("3", new DData("l", new DData("101", 3L, "102", 4L, "10000", 2L)))).RefreshSlots();
			await Redis.USER.SortedSetAddGreaterAsync("rank:1001", ctx.Guids[1], 600);
			try
			{
				DData blue = (await ctx.Command(0, 1830)).QueryData("state").QueryData("guards").QueryData("0");
				Assert.Equal((ctx.Guids[1], false, 600L), (blue.QueryString("sourceGuid"), blue.QueryBoolean("isRobot"), blue.QueryLong("power")));
			}
			finally
			{
				using var redis = StackExchange.Redis.ConnectionMultiplexer.Connect("127.0.0.1:6379");
				redis.GetDatabase().SortedSetRemove("rank:1001", ctx.Guids[1]);
			}
		});

		[Fact]
		public Task BlessingsSetWhileTheZoneIsAskedAreKept() => Run(1, 1, async ctx =>
		{
			// While the login's refresh deals the guards, and while info asks for the day.
			Player player = ctx.Role(0).Player;
			ETTask refresh = WandengService.RefreshDaily(ctx.Role(0));
			ETTask<DData> prepare = RoleCommand.Dispatch(player, 1831, new DData("blessings", new[] { 11, 0, 0, 0, 0, 0, 0 }));
			await refresh;
			await prepare;
			DData state = ((Wandeng)ctx.Role(0).GetThemeByType(263)).State;
			Assert.Equal((3, 11), (state.QueryData("guards").Count, state.QueryIntArray("blessings")[0]));
			ETTask<DData> info = RoleCommand.Dispatch(player, 1830, new DData());
			prepare = RoleCommand.Dispatch(player, 1831, new DData("blessings", new[] { 11, 21, 0, 0, 0, 0, 0 }));
			await prepare;
			Assert.Equal(new[] { 11, 21, 0, 0, 0, 0, 0 }, (await info).QueryData("state").QueryIntArray("blessings"));
		});

		[Fact]
		public Task ALoginInTheGuardWindowDealsTheGuards() => Run(1, 1, async ctx =>
		{
			Assert.Equal(0, ((Wandeng)ctx.Role(0).GetThemeByType(263)).State.QueryData("guards").Count);
			ctx.Sessions[0] = await fixture.Login(ctx.Guids[0]);
			Assert.Equal(3, ((Wandeng)ctx.Role(0).GetThemeByType(263)).State.QueryData("guards").Count);
		});
	}
}
