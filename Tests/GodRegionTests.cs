/*
 * Drives the god-region feature in two ways: through client commands over logged-in Sessions, and
 * through InnerCommand messages sent to the fixture's inner address. The center's in-memory state
 * is read and changed through ZoneGodRegionComponent.Instance. WithRoles makes random "gr" guids
 * and clears regions before the test. Afterwards it removes each guid's battle and busy entry and
 * Redis keys, then clears the regions again. Seat writes chosen guids straight into region 1's
 * seats, so tests can set up ranks without fighting. Battle ends are awaited by polling BusyList
 * or BlessTimer every 50 ms, up to 100 times.
 */
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Castle-peak clients and the god-region handlers of the center role of the same AllServer
	/// program. Each test starts regions 1 and 2 anew (robot seats) and removes them after.
	/// </summary>
	[Collection("Program")]
	public class GodRegionTests
	{
		private readonly ProgramFixture fixture;

		public GodRegionTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		private static ZoneGodRegionComponent Center => ZoneGodRegionComponent.Instance;

		/// <summary>
		/// Failures come back as a reply whose "err" string is compared against Localize constants.
		/// </summary>
		private static string Err(DData reply) => reply.QueryString("err");

		private ETTask<DData> Inner(ushort msgId, DData args) => InnerCommand.Send(this.fixture.InnerAddress, msgId, args);

		private static async ETTask ResetRegions()
		{
			// Removing both region keys and saving makes the next 9232 request build region 1
			// again from its robot seats.
			Center.Data.Regions.Remove("1");
			Center.Data.Regions.Remove("2");
			await Center.Data.SaveAsync();
		}

		/// <summary>
		/// Seats the guids from rank 1 in region 1 (robots below).
		/// </summary>
		private async ETTask<ZoneGodRegion> Seat(params string[] guids)
		{
			// The cast on the next line has no null check, so this request must leave region 1 in
			// Center.Data.Regions.
			await Inner(9232, new DData("partid", 1));
			var region = (ZoneGodRegion)Center.Data.Regions.Query("1");
			DData seats = region.Seats;
			for (int i = 0; i < guids.Length; i++)
			{
				// Seat keys are rank strings: guids[0] goes to "1", guids[1] to "2", and so on.
				// Zone 7 is the value that the 9238 lookups in the guard test filter on.
				seats.SetData((i + 1).ToString(), new DData("nick", guids[i], "name", guids[i], "power", 1, "zone", 7));
			}
			// Assigns the edited DData back through the Seats property before the domain is saved.
			region.Seats = seats;
			await Center.Data.SaveAsync();
			return region;
		}

		private async Task WithRoles(int count, Func<string[], ETTask> test)
		{
			// Each guid is "gr" followed by a random number in [1000000, int.MaxValue).
			string[] guids = Enumerable.Range(0, count).Select(_ => "gr" + Random.Shared.Next(1000000, int.MaxValue)).ToArray();
			try
			{
				await this.fixture.Run(async () =>
				{
					await ResetRegions();
					await test(guids);
				});
			}
			finally
			{
				// The cleanup is in a second Run inside finally, so it happens even when the test
				// body throws.
				await this.fixture.Run(async () =>
				{
					foreach (string guid in guids)
					{
						// Battles and BusyList are keyed by RadixHelper.UID of the guid, not by
						// the guid itself.
						Center.Battles.Remove(RadixHelper.UID(guid));
						Center.BusyList.Remove(RadixHelper.UID(guid));
						ProgramFixture.DeleteKeys($"{guid}:*");
					}
					await ResetRegions();
				});
			}
		}

		[Fact]
		public Task ACastlePeakClientListsFightsAndSettlesUntilItHosts() => WithRoles(2, async guids =>
		{
			Session a = await this.fixture.Login(guids[0]);
			Session b = await this.fixture.Login(guids[1]);
			DData all = await ProgramFixture.Command(a, 8008, new DData("partid", 1));
			// A fresh role is unranked (rank 0) and sees 5 entries in region 1; with every region
			// newly built, the first of these is a robot.
			Assert.Equal((0, 5), (all.QueryInt("rank"), all.QueryDataArray("list").Length));
			Assert.True(all.QueryDataArray("list")[0].QueryBoolean("robot"));
			Assert.Equal(new[] { 3, 3 }, all.QueryDataArray("regions").Select(r => r.QueryDataArray("list").Length));
			// Reporting a result with no battle started fails with GodRegion_State.
			Assert.Equal(Localize.GodRegion_State, Err(await ProgramFixture.Command(a, 8010, new DData("isWin", true))));

			int rank = 0;
			// Each won challenge moves A to the defender's rank. For example, 0 → 5 → 3 → 1: the
			// enemy must rank in 1..5 on the first try and strictly above A afterwards, so the
			// loop ends within 5 wins.
			for (int i = 0; i < 20 && rank != 1; i++)
			{
				DData enemy = await ProgramFixture.Command(a, 8009, new DData("partid", 1, "team", new DData("name", "A")));
				int defRank = enemy.QueryData("enemy").QueryInt("rank");
				Assert.InRange(defRank, 1, rank == 0 ? 5 : rank - 1);
				DData over = await ProgramFixture.Command(a, 8010, new DData("isWin", true));
				Assert.Equal((true, defRank, rank), (over.QueryBoolean("win"), over.QueryInt("rank"), over.QueryInt("oldRank")));
				rank = defRank;
			}
			Assert.Equal(1, rank);
			// The rank-1 holder is expected to be unable to challenge again.
			Assert.Equal(Localize.GodRegion_Busy, Err(await ProgramFixture.Command(a, 8009, new DData("partid", 1))));

			// B loses to A: A's region counts the defence.
			DData fight = await ProgramFixture.Command(b, 8009, new DData("partid", 1));
			// B's opponent is random. Only when it is A can this check that A, as a defender
			// already in a fight, is busy.
			if (fight.QueryData("enemy").QueryInt("rank") == 1)
			{
				Assert.Equal(Localize.GodRegion_Busy, Err(await Inner(9233, new DData("nick", guids[0], "partid", 1))));
			}
			Assert.False((await ProgramFixture.Command(b, 8010, new DData("isWin", false))).QueryBoolean("win"));
			Assert.Equal(Localize.GodRegion_NotHost, Err(await ProgramFixture.Command(b, 8012, new DData())));
			DData host = await ProgramFixture.Command(a, 8012, new DData());
			Assert.Equal((1, guids[0]), (host.QueryInt("partid"), host.QueryString("host")));

			// Loading ZoneGod again from storage shows that the host's seat 1 kept the team name
			// "A" from A's first challenge, and that B lost and so holds no rank in A's region.
			ZoneGod stored = await GameplayDomain.Create<ZoneGod>(App.AppId);
			Assert.Equal(("A", 0), (stored.Regions.GetHosted(guids[0]).Seat(1).QueryString("name"), stored.Regions.GetHosted(guids[0]).RankOf(guids[1])));
		});

		[Fact]
		public Task BattlesEndWhenRemovedExpiredOrTheSeatMoved() => WithRoles(3, async g =>
		{
			// Partid 99 is a region that the test never built.
			Assert.Equal(Localize.Data_Error, Err(await Inner(9231, new DData("nick", g[0], "partid", 99))));
			await Seat(g[0], g[1]);
			DData start = await Inner(9233, new DData("nick", g[1], "partid", 1, "name", "B"));
			Assert.Equal((true, 1, "gr"), (start.QueryBoolean("res"), start.QueryData("enemy").QueryInt("rank"), g[0][..2]));
			// A role already in a battle cannot start another.
			Assert.Equal(Localize.GodRegion_Busy, Err(await Inner(9233, new DData("nick", g[1], "partid", 1))));
			Assert.True((await Inner(9231, new DData("partid", 1))).QueryDataArray("list")[0].QueryBoolean("busy"));
			await Inner(9234, new DData("nick", g[1], "partid", 1));
			// After 9234, the battle no longer accepts a 9235 result.
			Assert.Equal(Localize.GodRegion_State, Err(await Inner(9235, new DData("nick", g[1], "partid", 1, "group", 1))));

			// The seat changes hands while B fights for it: the battle moves nobody.
			await Inner(9233, new DData("nick", g[1], "partid", 1));
			// Moves seat 1 to g[2] while g[1]'s battle is open. The result must then be a loss
			// with g[1] still at rank 2.
			await Seat(g[2], g[1]);
			DData over = await Inner(9235, new DData("nick", g[1], "partid", 1, "group", 1));
			Assert.Equal((false, 2), (over.QueryBoolean("win"), over.QueryInt("rank")));

			// A won challenge swaps the seats; the new host starts without guards.
			ZoneGodRegion region = await Seat(g[0], g[1]);
			// The guard list is set on the live region, so the swap below can be seen to clear it.
			region.Guards = new List<string> { g[1] };
			await Inner(9233, new DData("nick", g[1], "partid", 1));
			over = await Inner(9235, new DData("nick", g[1], "partid", 1, "group", 1, "name", "B", "zone", 7));
			// g[1] wins from rank 2 to rank 1, g[0] drops to 2, the guards are emptied and Since
			// is set for the new host.
			Assert.Equal((true, 1, 2), (over.QueryBoolean("win"), over.QueryInt("rank"), over.QueryInt("oldRank")));
			Assert.Equal((2, 0), (region.RankOf(g[0]), region.Guards.Count));
			Assert.True(region.Since > 0);

			await Inner(9233, new DData("nick", g[0], "partid", 1));
			// Setting ExpiredTime to 0 makes the battle expire. The loop waits up to 5 seconds
			// (100 × 50 ms) for the center to drop g[0] from BusyList.
			Center.Battles[RadixHelper.UID(g[0])].ExpiredTime = 0;
			for (int i = 0; i < 100 && Center.BusyList.Contains(RadixHelper.UID(g[0])); i++)
			{
				await Task.Delay(50);
			}
			Assert.False(Center.Battles.ContainsKey(RadixHelper.UID(g[0])));
		});

		[Fact]
		public Task TheHostAnswersGuardAndGreyRobeRequestsAndTheyOutliveARestart() => WithRoles(4, async g =>
		{
			// g[0] is host of region 1 and g[1] holds rank 2. g[2] and g[3] have no seat.
			await Seat(g[0], g[1]);
			Assert.Equal(Localize.GodRegion_NotIn, Err(await Inner(9240, new DData("nick", g[2], "playerId", g[0]))));
			Assert.Equal(Localize.GodRegion_NotHost, Err(await Inner(9240, new DData("nick", g[1], "playerId", g[2]))));
			// A seated non-host's request gives kind 1. Sending the same request again fails with
			// GodRegion_State.
			Assert.Equal(1, (await Inner(9240, new DData("nick", g[1], "playerId", g[0]))).QueryInt("kind"));
			Assert.Equal(Localize.GodRegion_State, Err(await Inner(9240, new DData("nick", g[1], "playerId", g[0]))));
			Assert.Equal(2, (await Inner(9241, new DData("nick", g[2], "tarid", g[0]))).QueryInt("kind"));

			Assert.Equal(Localize.GodRegion_NotHost, Err(await Inner(9242, new DData("nick", g[1], "playerId", g[2]))));
			// 9242 from the host for g[3] fails with State, because g[3] sent nothing.
			Assert.Equal(Localize.GodRegion_State, Err(await Inner(9242, new DData("nick", g[0], "playerId", g[3]))));
			DData host = await Inner(9242, new DData("nick", g[0], "playerId", g[1]));
			Assert.Equal(new[] { g[1] }, host.QueryStringList("guards"));
			host = await Inner(9243, new DData("nick", g[0], "playerId", g[2]));
			// Answering 9242 for g[1] took that request away, and g[2]'s request is cleared by
			// 9243, so both lists are empty.
			Assert.Equal((0, 0), (host.QueryData("requests").Count, host.QueryStringList("grayers").Count));
			await Inner(9241, new DData("nick", g[2], "tarid", g[0]));
			// g[2] asks again, and 9244 with state 1 adds it to the grey-robe list.
			host = await Inner(9244, new DData("nick", g[0], "state", 1));
			Assert.Equal(new[] { g[2] }, host.QueryStringList("grayers"));

			Assert.Equal(Localize.GodRegion_NotIn, Err(await Inner(9329, new DData("nick", g[0], "playerId", g[3]))));
			// 9329 adds g[2] as a guard after g[1] and refuses g[3] as not in the region.
			Assert.Equal(new[] { g[1], g[2] }, (await Inner(9329, new DData("nick", g[0], "playerId", g[2]))).QueryStringList("guards"));
			Assert.Contains((await Inner(9238, new DData("zone", 7))).QueryDataArray("list"), r => r.QueryString("host") == g[0]);
			// Seat puts every seated role in zone 7, so the zone 8 lookup must find no region.
			Assert.Empty((await Inner(9238, new DData("zone", 8))).QueryDataArray("list"));

			// LoadAsync rebuilds the component from storage; guards and grey robes read afterwards
			// must be the saved ones.
			await ZoneGodRegionComponentSystem.LoadAsync(Center);
			host = await Inner(9237, new DData("nick", g[0]));
			Assert.Equal(new[] { g[1], g[2] }, host.QueryStringList("guards"));
			Assert.Equal(new[] { g[2] }, host.QueryStringList("grayers"));
		});

		[Fact]
		public Task TheDailyBlessingIsClaimedOnceByMail() => WithRoles(2, async g =>
		{
			await Seat(g[0]);
			// Before any blessing has run, the host's claim answers Reward_Claimed, while a
			// non-host is refused.
			Assert.Equal(Localize.Reward_Claimed, Err(await Inner(9245, new DData("nick", g[0]))));
			Assert.Equal(Localize.GodRegion_NotHost, Err(await Inner(9245, new DData("nick", g[1]))));

			// As the timer's node does at GodRegionBlessTime; the scan then runs the blessing.
			Center.BlessTimer = () => ZoneGodRegionComponentSystem.Bless(Center).Coroutine();
			for (int i = 0; i < 100 && Center.BlessTimer != null; i++)
			{
				await Task.Delay(50);
			}
			Assert.Equal(1, (await Inner(9237, new DData("nick", g[0]))).QueryInt("blesses"));
			// The first claim gives num 1, and a second claim the same day is refused.
			Assert.Equal(1, (await Inner(9245, new DData("nick", g[0]))).QueryInt("num"));
			Assert.Equal(Localize.Reward_Claimed, Err(await Inner(9245, new DData("nick", g[0]))));
			// The short wait gives the mail time to arrive before g[0]'s "m" mailbox hash is read;
			// it must hold exactly one mail whose first attachment carries 100.
			await Task.Delay(100);
			DData mail = DData.RestoreJson((await Redis.USER.GetHashAllAsync(RedisMailBox.GetHashId(g[0], "m"))).Values.Single());
			Assert.Equal(100, mail.QueryDataArray("attach")[0].QueryInt("num"));
		});

		[Fact]
		public Task LegionWarLookupsAnswerFromTheStoredWar() => this.fixture.Run(async () =>
		{
			using var redis = StackExchange.Redis.ConnectionMultiplexer.Connect("127.0.0.1:6379");
			// The p1 hash holds teams keyed by role and the p2 hash holds points. Each value names
			// its legion under "p1".
			string teams = $"ZoneLegionWar:{App.AppId}:p1", points = $"ZoneLegionWar:{App.AppId}:p2";
			try
			{
				redis.GetDatabase().HashSet(teams, "grT", new DData("p1", "grL").ToRedis());
				redis.GetDatabase().HashSet(points, "grP1", new DData("p1", "grL").ToRedis());
				redis.GetDatabase().HashSet(points, "grP2", new DData("p1", "grL").ToRedis());
				redis.GetDatabase().HashSet(points, "grP3", new DData("p1", "grM").ToRedis());
				// Loads from the hashes written above, so every lookup below answers from stored
				// data.
				await ZoneLegionWarComponentSystem.LoadAsync(ZoneLegionWarComponent.Instance);
				ZoneLegionWarComponent war = ZoneLegionWarComponent.Instance;
				Assert.Equal("grL", war.GetTeam("grT").Export().QueryString("p1"));
				Assert.Null(war.GetTeam("grX"));
				Assert.Equal("grM", war.GetPoint("grP3").Legion);
				Assert.Null(war.GetPoint("grT"));
				// Only grP1 and grP2 belong to grL; grP3 belongs to grM and is left out.
				Assert.Equal(new[] { "grL", "grL" }, war.GetLegionPoints("grL").Select(p => p.Legion));
			}
			finally
			{
				// Deletes just the fields this test wrote, leaving other war data in the same
				// hashes alone.
				redis.GetDatabase().HashDelete(teams, "grT");
				redis.GetDatabase().HashDelete(points, new StackExchange.Redis.RedisValue[] { "grP1", "grP2", "grP3" });
			}
		});
	}
}
