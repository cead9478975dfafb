/*
 * Tests the wild roar legion race through game client sessions. WithLegion logs in new roles,
 * creates a named legion, joins the first members roles to it and saves everything, then calls the
 * test with the legion guid, the role guids and their sessions. Replies are checked by their err
 * field or by fields such as s, p and next. Racing reads the race's in-memory entry for a legion.
 * Cleanup deletes the roles' and legion's Redis keys, removes the legion's field from the race
 * hash and reloads the race, so no test legion stays in it.
 */
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Legion members run the wild roar commands over game client connections. The roles are put in
	/// a legion of their own with Legion.Join, as the legion's home server does.
	/// </summary>
	[Collection("Program")]
	public class WildRoarTests
	{
		private readonly ProgramFixture fixture;

		public WildRoarTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Finds the role through PlayerComponent by the uid RadixHelper derives from the guid.
		/// </summary>
		private static Role RoleOf(string guid) => PlayerComponent.Instance.Get(RadixHelper.UID(guid)).Role;

		private static string Err(DData reply) => reply.QueryString("err");

		private static ETTask<DData> Command(Session session, ushort msgId, DData args = null) => ProgramFixture.Command(session, msgId, args ?? new DData());

		/// <summary>
		/// Null when the legion has no race entry, as RolesOutOfALegionOrTheRaceAreRefused checks.
		/// </summary>
		private static WildRoarLegion Racing(string legion) => WildRoarComponent.Instance.Data.Legions.GetLegion(legion);

		/// <summary>
		/// Logs in count new roles, the first members of a new legion named "Wolves" (none with
		/// members 0), runs test with the legion's guid, and removes the roles, the legion and its
		/// race entry.
		/// </summary>
		private async Task WithLegion(int count, int members, Func<string, string[], Session[], ETTask> test)
		{
			// Random suffixes keep these roles and legions apart from those of other tests in the
			// shared program.
			string[] guids = Enumerable.Range(0, count).Select(_ => "wr" + Random.Shared.Next(1000000, int.MaxValue)).ToArray();
			string lg = "wrlg" + Random.Shared.Next(1000000, int.MaxValue);
			try
			{
				await this.fixture.Run(async () =>
				{
					var sessions = new Session[count];
					for (int i = 0; i < count; i++)
					{
						sessions[i] = await this.fixture.Login(guids[i]);
					}
					// Loads a legion for a fresh guid and fills it in. Roles at index members and
					// above are logged in but never join.
					Legion legion = await Legion.LoadAsync(lg);
					legion.Profile.Name = "Wolves";
					legion.Profile.Icon = 7;
					for (int i = 0; i < members; i++)
					{
						legion.Join(RoleOf(guids[i]));
						// Each joined role is saved, so its legion is read back after a relogin.
						await RoleOf(guids[i]).SaveAsync();
					}
					await legion.SaveAsync();
					await test(lg, guids, sessions);
					foreach (Session session in sessions)
					{
						// Sessions are removed only when test returns; after a throw the finally
						// still clears Redis and reloads the race.
						Game.Scene.GetComponent<NetworkComponent>().Remove(session.InstanceId);
					}
				});
			}
			finally
			{
				foreach (string guid in guids)
				{
					ProgramFixture.DeleteKeys($"{guid}:*");
				}
				ProgramFixture.DeleteKeys($"legion:{lg}:*");
				using var redis = StackExchange.Redis.ConnectionMultiplexer.Connect("127.0.0.1:6379");
				// The legion's race entry is a field of this hash under the dist id; deleting it
				// and then reloading drops the legion from the race.
				redis.GetDatabase().HashDelete($"WildRoarData:{App.DistId}:p2", lg);
				await this.fixture.Run(() => WildRoarComponentSystem.LoadAsync(WildRoarComponent.Instance));
			}
		}

		[Fact]
		public Task MembersJoinOnceAndTheRaceSurvivesARestart() => WithLegion(2, 2, async (lg, guids, s) =>
		{
			// 9150 signs the role's legion into the race and returns its guid, name, icon, jp and
			// speed s. The speed is 10.5 with one member and 11 with two.
			DData first = await Command(s[0], 9150);
			Assert.Equal(lg, first.QueryString("guid"));
			Assert.Equal("Wolves", first.QueryString("name"));
			Assert.Equal(7, first.QueryInt("icon"));
			Assert.Equal(1, first.QueryInt("jp"));
			Assert.Equal(10.5, first.QueryDouble("s"));
			// The same role signing in again is refused with WildRoar_Joined.
			Assert.Equal(Localize.WildRoar_Joined, Err(await Command(s[0], 9150)));
			Assert.Equal(11, (await Command(s[1], 9150)).QueryDouble("s"));

			// A restart reads the race and the roles' legion back from Redis.
			await WildRoarComponentSystem.LoadAsync(WildRoarComponent.Instance);
			// The second role logs in again, so its legion comes from its saved data.
			Game.Scene.GetComponent<NetworkComponent>().Remove(s[1].InstanceId);
			s[1] = await this.fixture.Login(guids[1]);
			Assert.Equal(lg, RoleOf(guids[1]).Legion.Guid);
			DData data = await Command(s[1], 9151);
			// ver equals the current day start.
			Assert.Equal(DateMgr.Game.GetDayStartTime(), data.QueryLong("ver"));
			DData mine = data.QueryDataArray("legions").Single(l => l.QueryString("guid") == lg);
			// After the reload p is 2 and s is still 11.
			Assert.Equal(2, mine.QueryInt("p"));
			Assert.Equal(11, mine.QueryDouble("s"));
			// CheckJoin still knows the member from before the reload, so a repeat 9150 is
			// refused.
			Assert.True(Racing(lg).CheckJoin(guids[1]));
			Assert.Equal(Localize.WildRoar_Joined, Err(await Command(s[1], 9150)));
		});

		[Fact]
		public Task ItemsAreBoughtAndUsedAtTheirCostsUpToTheirLimit() => WithLegion(1, 1, async (lg, guids, s) =>
		{
			Role role = RoleOf(guids[0]);
			await Command(s[0], 9150);
			// Buying fails while the role holds none of 1460. After 120 are given, buying two
			// leaves 20, so each costs 50.
			Assert.Equal(Localize.NotEnough_Item, Err(await Command(s[0], 9154, new DData("id", 1461, "num", 2))));
			role.GiveBonus(1460, 120, "test");
			role.ExportBonus();
			DData bought = await Command(s[0], 9154, new DData("id", 1461, "num", 2));
			Assert.Equal(2, bought.QueryData("bonus").QueryInt("1461"));
			Assert.Equal(20, role.GetItemNum(1460));
			// An id that is not for sale is Data_Error.
			Assert.Equal(Localize.Data_Error, Err(await Command(s[0], 9154, new DData("id", 1))));

			// Each use adds 2.5 to s: 10.5 to 13, then 15.5. bf records how many uses are running.
			DData used = await Command(s[0], 9153, new DData("id", 1461));
			Assert.Equal(13, used.QueryDouble("s"));
			Assert.Equal(1, used.QueryData("bf").QueryData("1461").QueryInt("num"));
			Assert.Equal(15.5, (await Command(s[0], 9153, new DData("id", 1461))).QueryDouble("s"));
			Assert.Equal(0, role.GetItemNum(1461));
			role.GiveBonus(1461, 1, "test");
			// After another 1461 is given, the third use is refused by the limit and the item is
			// left untouched.
			Assert.Equal(Localize.WildRoar_UseLimit, Err(await Command(s[0], 9153, new DData("id", 1461))));
			// 1462 is not held, so using it is refused for lack of items.
			Assert.Equal(Localize.NotEnough_Item, Err(await Command(s[0], 9153, new DData("id", 1462))));
			Assert.Equal(1, role.GetItemNum(1461));

			// 9152 reports the stage: speed unchanged and next about 600 seconds after now.
			DData stage = await Command(s[0], 9152);
			Assert.Equal(15.5, stage.QueryDouble("s"));
			Assert.InRange(stage.QueryLong("next") - stage.QueryLong("now"), 590, 600);
		});

		[Fact]
		public Task AnItemRunningOutSettlesTheDistanceAtItsEnd() => WithLegion(1, 1, async (lg, guids, s) =>
		{
			await Command(s[0], 9150);
			// Two uses of 1461 since 200 s ago, the first ended 100 s ago.
			long now = DateMgr.Game.Now;
			WildRoarLegion legion = Racing(lg);
			legion.StartTime = now - 200;
			legion.NewSpeed = 15.5;
			// sq lists the end time of each use: one already ended at now - 100 and one still runs
			// to now + 500.
			legion.Buffs = new DData("1461", new DData("sq", new List<long> { now - 100, now + 500 }, "num", 2, "a", 5.0));

			DData stage = await Command(s[0], 9152);
			// Settling drops the ended use: s falls from 15.5 to 13, and next is the remaining
			// use's end.
			Assert.Equal(13, stage.QueryDouble("s"));
			Assert.Equal(now + 500, stage.QueryLong("next"));
			// Distance: 100 s at 15.5 up to the first end is 1550, then 13 per second for the 100
			// to 102 s since, allowing for clock ticks.
			Assert.InRange(stage.QueryDouble("d"), 1550 + 13 * 100, 1550 + 13 * 102);
			Assert.Equal(1, legion.GetItemUseUpperLimit(1461));
		});

		[Fact]
		public Task RolesOutOfALegionOrTheRaceAreRefused() => WithLegion(3, 2, async (lg, guids, s) =>
		{
			// guids[2] is outside the legion, since only two of three joined, so every command
			// returns Legion_NotJoin.
			foreach (ushort msgId in new ushort[] { 9150, 9151, 9152, 9153, 9154 })
			{
				Assert.Equal(Localize.Legion_NotJoin, Err(await Command(s[2], msgId)));
			}
			// guids[1] is a member but never signed up, so stage and use return WildRoar_NotJoin.
			Assert.Equal(Localize.WildRoar_NotJoin, Err(await Command(s[1], 9152)));
			Assert.Equal(Localize.WildRoar_NotJoin, Err(await Command(s[1], 9153, new DData("id", 1461))));

			// A legion that nothing stores is not signed up.
			RoleOf(guids[2]).Legion.Guid = lg + "x";
			// Only the in-memory guid changes; sign-up returns Data_Error and no race entry is
			// created.
			Assert.Equal(Localize.Data_Error, Err(await Command(s[2], 9150)));
			Assert.Null(Racing(lg + "x"));

			// Leaving the legion closes its commands again.
			Legion legion = await Legion.LoadAsync(lg);
			// After Leave and save, guids[1] is refused again and one member remains.
			legion.Leave(RoleOf(guids[1]));
			await legion.SaveAsync();
			Assert.Equal(Localize.Legion_NotJoin, Err(await Command(s[1], 9151)));
			Assert.Equal(1, (await Legion.LoadAsync(lg)).Members.Count);
		});
	}
}
