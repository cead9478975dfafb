/*
 * Sends inner commands to the program's inner address as a game server would, then checks replies
 * and stored state for a duel ladder, a voted cup and a dice map matchmaker. Each test runs
 * through WithGuids. WithGuids makes fresh guids with a prefix and runs the test inside
 * fixture.Run. Afterwards it deletes the guids' role keys and their fields in four zone hashes,
 * then reloads the three zone components. Zone data is shared by the run, so checks compare
 * against ranks and vote counts read from earlier replies. Command failures come back as localized
 * strings under err.
 */
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 一骑当先, 天神异域杯 and 周年庆骰子: inner commands sent as a game server sends them reach the
	/// center role of the AllServer program, whose notices come back to its game role. The center's
	/// domains are shared by the run, so ranks and matches are read from the replies.
	/// </summary>
	[Collection("Program")]
	public class DestinyArenaTests
	{
		private readonly ProgramFixture fixture;

		public DestinyArenaTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Returns the ETTask without wrapping it in fixture.Run. It is only called from test
		/// bodies that WithGuids already runs there.
		/// </summary>
		private ETTask<DData> Inner(ushort msgId, DData args) => InnerCommand.Send(this.fixture.InnerAddress, msgId, args);

		private static string Err(DData reply) => reply.QueryString("err");

		/// <summary>
		/// Finds the role through PlayerComponent by the uid RadixHelper.UID makes of the guid. The
		/// tests call it while the guid's session is open.
		/// </summary>
		private static Role RoleOf(string guid) => PlayerComponent.Instance.Get(RadixHelper.UID(guid)).Role;

		/// <summary>
		/// Ends a login session by removing it from the NetworkComponent.
		/// </summary>
		private static void Close(Session session) => Game.Scene.GetComponent<NetworkComponent>().Remove(session.InstanceId);

		/// <summary>
		/// Runs test with count new guids, then removes their role keys and their fields of the
		/// center's hashes, and reloads the center's domains.
		/// </summary>
		private async Task WithGuids(string prefix, int count, Func<string[], ETTask> test)
		{
			// Each guid is the prefix plus a random number from 1000000 up, so runs don't share
			// members.
			string[] guids = Enumerable.Range(0, count).Select(_ => prefix + Random.Shared.Next(1000000, int.MaxValue)).ToArray();
			try
			{
				await this.fixture.Run(() => test(guids));
			}
			finally
			{
				using var redis = StackExchange.Redis.ConnectionMultiplexer.Connect("127.0.0.1:6379");
				foreach (string guid in guids)
				{
					// Cleanup runs even when the test fails. The later reload brings the
					// components' memory back in line with the cleaned Redis.
					ProgramFixture.DeleteKeys($"{guid}:*");
					foreach (string hash in new[] { "ZoneDestinyArena:1:p2", "ZoneDestinyArenaCup:1:p2", "ZoneDestinyArenaCup:1:p3", "ZoneDiceMapMatch:1:p1" })
					{
						redis.GetDatabase().HashDelete(hash, guid);
					}
				}
				await this.fixture.Run(async () =>
				{
					await ZoneDestinyArenaComponentSystem.LoadAsync(ZoneDestinyArenaComponent.Instance);
					await ZoneDestinyArenaCupComponentSystem.LoadAsync(ZoneDestinyArenaCupComponent.Instance);
					await ZoneDiceMapMatchComponentSystem.LoadAsync(ZoneDiceMapMatchComponent.Instance);
				});
			}
		}

		[Fact]
		public Task ADuelMovesTheLadderAndASweepPaysOnce() => WithGuids("da", 3, async g =>
		{
			// The first joiner's rank is taken from the reply, and the next joiner is expected one
			// place below it.
			int rankA = (await Inner(17201, new DData("id", g[0], "team", new DData("name", "A")))).QueryInt("rank");
			Assert.Equal(rankA + 1, (await Inner(17201, new DData("id", g[1]))).QueryInt("rank"));
			DData list = await Inner(17201, new DData("id", g[2]));
			// The third joiner's list starts with g[1], then g[0].
			Assert.Equal(new[] { g[1], g[0] }, list.QueryDataArray("list").Take(2).Select(m => m.QueryString("guid")));

			// A duel check fails for an unknown id, for a target g[1] may not challenge (here
			// g[2]), and for a target already in a duel. A valid check returns the target's team
			// and rank.
			Assert.Equal(Localize.ZoneDan_NotJoin, Err(await Inner(17203, new DData("id", "da0unknown", "target", g[0]))));
			Assert.Equal(Localize.Battle_NotMatch, Err(await Inner(17203, new DData("id", g[1], "target", g[2]))));
			DData check = await Inner(17203, new DData("id", g[1], "target", g[0]));
			Assert.Equal(("A", rankA), (check.QueryData("target").QueryData("team").QueryString("name"), check.QueryData("target").QueryInt("rank")));
			Assert.Equal(Localize.ZoneDan_Busy, Err(await Inner(17203, new DData("id", g[2], "target", g[1]))));
			// Both duelists are left out of a third player's list while their duel is open.
			Assert.DoesNotContain((await Inner(17201, new DData("id", g[2]))).QueryDataArray("list"), m => m.QueryString("guid") == g[0] || m.QueryString("guid") == g[1]);
			// As before any settlement (Settle below sets it again): nothing is swept yet.
			ZoneDestinyArenaComponent.Instance.PreviousSeasonVersion = 0;
			// A player in a duel reports battle 1 and swept 0.
			DData busy = await Inner(17221, new DData("id", g[0]));
			Assert.Equal((1, 0), (busy.QueryInt("battle"), busy.QueryInt("swept")));

			// A win with res 1 swaps places: g[1] takes rankA and g[0] drops to rankA + 1.
			// Balancing the same duel again fails.
			DData balance = await Inner(17204, new DData("id", g[1], "target", g[0], "res", 1));
			Assert.Equal((rankA, rankA + 1), (balance.QueryInt("rank"), balance.QueryInt("oldRank")));
			Assert.Equal(Localize.Data_Error, Err(await Inner(17204, new DData("id", g[1], "target", g[0], "res", 1))));
			// g[0] gets one report naming g[1] as the attacker, with win 0 and attack 0 from its
			// side, plus its new rank.
			DData report = (await Inner(17202, new DData("id", g[0]))).QueryDataArray("list").Single();
			Assert.Equal((g[1], 0, 0, rankA + 1), (report.QueryString("guid"), report.QueryInt("win"), report.QueryInt("attack"), report.QueryInt("rank")));
			Assert.Equal(rankA, (await Inner(17218, new DData("id", g[1]))).QueryInt("rank"));
			// Without an id the rank query gives 0.
			Assert.Equal(0, (await Inner(17218, new DData())).QueryInt("rank"));

			// A lost duel moves nobody.
			await Inner(17203, new DData("id", g[0], "target", g[1]));
			// A result of 0 leaves g[0] at rankA + 1.
			Assert.Equal(rankA + 1, (await Inner(17204, new DData("id", g[0], "target", g[1], "res", 0))).QueryInt("rank"));

			// A sweep before a settlement fails. After Settle it pays 200 for ranks 1 to 3 and 100
			// below, and only once. The 17222 list holds g[1] only when its rank is 3 or better.
			Assert.Equal(Localize.Data_Error, Err(await Inner(17217, new DData("id", g[1]))));
			await ZoneDestinyArenaComponentSystem.Settle(ZoneDestinyArenaComponent.Instance);
			DData sweep = await Inner(17217, new DData("id", g[1]));
			Assert.Equal((rankA, rankA <= 3 ? 200 : 100), (sweep.QueryInt("rank"), sweep.QueryDataArray("bonus").Single().QueryInt("num")));
			Assert.Equal(Localize.Reward_Claimed, Err(await Inner(17217, new DData("id", g[1]))));
			Assert.Equal(Localize.ZoneDan_NotJoin, Err(await Inner(17217, new DData("id", "da0unknown"))));
			Assert.Equal(rankA <= 3, (await Inner(17222, new DData())).QueryDataArray("list").Any(m => m.QueryString("guid") == g[1]));

			// After a reload from Redis the rank, day rank, swept flag and both reports survive,
			// so a second sweep is still refused.
			await ZoneDestinyArenaComponentSystem.LoadAsync(ZoneDestinyArenaComponent.Instance);
			DData info = await Inner(17221, new DData("id", g[1]));
			Assert.Equal((rankA, rankA, 1), (info.QueryInt("rank"), info.QueryInt("dayRank"), info.QueryInt("swept")));
			Assert.Equal(2, (await Inner(17202, new DData("id", g[1]))).QueryDataArray("list").Length);
			Assert.Equal(Localize.Reward_Claimed, Err(await Inner(17217, new DData("id", g[1]))));
		});

		[Fact]
		public Task ABalanceEndsOnlyTheDuelChecked() => WithGuids("da", 4, async g =>
		{
			foreach (string guid in g)
			{
				await Inner(17201, new DData("id", guid));
			}
			await Inner(17203, new DData("id", g[1], "target", g[0]));
			await Inner(17203, new DData("id", g[3], "target", g[2]));
			// With g[1] fighting g[0] and g[3] fighting g[2], a balance pairing g[3] with g[0]
			// fails. Ending g[3]'s duel leaves g[0] still in its own.
			Assert.Equal(Localize.Data_Error, Err(await Inner(17204, new DData("id", g[3], "target", g[0], "res", 1))));
			DData balance = await Inner(17204, new DData("id", g[3], "target", g[2], "res", 1));
			Assert.Equal(balance.QueryInt("oldRank") - 1, balance.QueryInt("rank"));
			Assert.Equal(1, (await Inner(17221, new DData("id", g[0]))).QueryInt("battle"));
		});

		[Fact]
		public Task CupVotesAreCountedAndTheGameSideIsPaid() => WithGuids("da", 3, async g =>
		{
			// Logs in g[0], a cup member, and g[2], the voter, so the game side can credit their
			// roles.
			Session[] sessions = { await this.fixture.Login(g[0]), await this.fixture.Login(g[2]) };
			await Inner(17201, new DData("id", g[0], "srv", this.fixture.InnerAddress, "team", new DData("name", "A")));
			await Inner(17201, new DData("id", g[1], "srv", this.fixture.InnerAddress));
			ZoneDestinyArenaCupComponent self = ZoneDestinyArenaCupComponent.Instance;
			// Reset starts a new cup version, which the match component is expected to pick up.
			await ZoneDestinyArenaCupComponentSystem.Reset(self);
			Assert.Equal(self.Data.Profile.Version, DestinyArenaCupMatchComponent.Instance.Version);

			DData open = await Inner(17208, new DData());
			string target = open.QueryString("guid1");
			// A vote naming the voter itself without srv is refused. The next vote adds its 4 to
			// vote1, and any further vote gives ZoneCup_Voted.
			Assert.Equal(Localize.Data_Error, Err(await Inner(17207, new DData("id", g[2], "target", g[2], "num", 4))));
			DData vote = await Inner(17207, new DData("id", g[2], "target", target, "num", 4, "srv", this.fixture.InnerAddress));
			Assert.Equal(open.QueryInt("vote1") + 4, vote.QueryInt("vote1"));
			Assert.Equal(Localize.ZoneCup_Voted, Err(await Inner(17207, new DData("id", g[2], "target", target, "num", 1))));
			Assert.Equal(4, (await Inner(17209, new DData("id", g[2]))).QueryInt("num"));
			// The round 1 entry counts the same vote1 as the vote reply.
			DData counted = (await Inner(17219, new DData())).QueryDataArray("list").Single(r => r.QueryInt("round") == 1);
			Assert.Equal(vote.QueryInt("vote1"), counted.QueryInt("vote1"));

			await ZoneDestinyArenaCupComponentSystem.PlayRound(self, 1);
			int winner = self.Data.VoteMatches.GetMatch(1).Winner;
			// The voter gets 8 vote items when side 1 wins round 1, and none otherwise.
			Assert.Equal(winner == 1 ? 8 : 0, RoleOf(g[2]).GetItemNum(CommonConfig.ZoneCupVoteItem));
			DData mine = await Inner(17213, new DData("id", g[0]));
			// The member's cup score is copied into its role profile under destinycup, cup, score.
			// A non-member gets Data_Error.
			Assert.Equal(mine.QueryInt("score"), RoleOf(g[0]).Profile.GetData("destinycup").QueryData("cup").QueryInt("score"));
			Assert.Equal(Localize.Data_Error, Err(await Inner(17213, new DData("id", g[2]))));
			Assert.Equal(2, (await Inner(17212, new DData("id", g[0]))).QueryInt("round"));
			Assert.Contains((await Inner(17216, new DData())).QueryDataArray("list"), m => m.QueryString("guid") == g[0]);
			DData[] top = (await Inner(17220, new DData())).QueryDataArray("list");
			// At most three entries, led by the highest score among all members.
			Assert.True(top.Length <= 3 && top[0].QueryInt("score") == self.Data.Members.Values.Cast<ZoneCupMember>().Max(m => m.Score));

			Assert.Equal("B", (await Inner(17214, new DData("id", g[0], "team", new DData("name", "B")))).QueryData("team").QueryString("name"));
			await Inner(17205, new DData("id", g[0], "team", new DData("name", "C")));
			int no = self.Data.Members.GetMember(g[0]).No;
			// Members are grouped 16 at a time by No, so No 17 falls in group (17 - 1) / 16 = 1.
			DData group = await Inner(17211, new DData("group", (no - 1) / 16));
			Assert.Equal("C", group.QueryDataArray("list").Single(m => m.QueryString("guid") == g[0]).QueryData("team").QueryString("name"));

			// The vote result is paid once a round of a cup, on the game side.
			var result = new DData("roleid", g[2], "ssid", 5, "result", 1, "move", 6);
			// The first report pays the move of 6, and a repeat pays 0.
			Assert.Equal(6, (await Inner(17210, result)).QueryInt("paid"));
			Assert.Equal(0, (await Inner(17210, result)).QueryInt("paid"));

			long version = self.Data.Profile.Version;
			// The counted vote survives a reload from Redis.
			await ZoneDestinyArenaCupComponentSystem.LoadAsync(self);
			Assert.Equal(counted.QueryInt("vote1"), (await Inner(17219, new DData())).QueryDataArray("list").Single(r => r.QueryInt("round") == 1).QueryInt("vote1"));
			// After 17215 raises the version by one and the match component reloads from version
			// 0, the same result is paid again under the new version. The old version is restored
			// afterwards.
			await Inner(17215, new DData("ver", version + 1));
			DestinyArenaCupMatchComponent.Instance.Version = 0;
			await DestinyArenaCupMatchSystem.LoadAsync(DestinyArenaCupMatchComponent.Instance);
			Assert.Equal(version + 1, DestinyArenaCupMatchComponent.Instance.Version);
			Assert.Equal(6, (await Inner(17210, result)).QueryInt("paid"));
			await Inner(17215, new DData("ver", version));
			// Sessions are closed here because WithGuids does not close them.
			foreach (Session session in sessions)
			{
				Close(session);
			}
		});

		[Fact]
		public Task DiceMapPlayersAreMatchedAndFinished() => WithGuids("dm", 2, async g =>
		{
			// A random level, with g[1] one above g[0], used to check that the two are matched
			// with each other.
			int level = Random.Shared.Next(1000000, 2000000);
			Session session = await this.fixture.Login(g[1]);
			// g[1]'s dicemap profile is saved while it is logged in, and the match reply is
			// expected to return that team.
			RoleOf(g[1]).Profile.SetData("dicemap", new DData("index", 7, "team", new DData("name", "Y")));
			await RoleOf(g[1]).SaveAsync();
			Close(session);
			await Inner(16002, new DData("id", g[0], "index", 1, "level", level, "srv", this.fixture.InnerAddress));
			await Inner(16002, new DData("id", g[1], "index", 7, "level", level + 1, "srv", this.fixture.InnerAddress));

			// An unknown id fails, and picking an opponent before the list was asked for gives
			// Battle_NotMatch.
			Assert.Equal(Localize.Data_Error, Err(await Inner(16003, new DData("id", "dm0unknown"))));
			Assert.Equal(Localize.Battle_NotMatch, Err(await Inner(16004, new DData("id", g[0], "ssid", g[1]))));
			Assert.Equal(g[1], (await Inner(16003, new DData("id", g[0]))).QueryDataArray("list")[0].QueryString("ssid"));
			DData match = await Inner(16004, new DData("id", g[0], "ssid", g[1]));
			Assert.Equal((level + 1, "Y"), (match.QueryInt("level"), match.QueryData("data").QueryData("team").QueryString("name")));

			await Inner(16005, new DData("id", g[0], "result", 1, "index", 9, "level", level));
			await Inner(16005, new DData("id", g[0], "result", 1, "index", 12, "level", level));
			await ZoneDiceMapMatchComponentSystem.LoadAsync(ZoneDiceMapMatchComponent.Instance);
			ZoneDiceMapPlayer player = ZoneDiceMapMatchComponent.Instance.Data.Players.GetPlayer(g[0]);
			// Index 9 with 1 win means the second result, for index 12, changed nothing. The match
			// is cleared, so picking g[1] again fails.
			Assert.Equal((9, 1, null), (player.Index, player.Wins, player.Match));
			Assert.Equal(Localize.Battle_NotMatch, Err(await Inner(16004, new DData("id", g[0], "ssid", g[1]))));
			// For an unknown guid, 16001 throws RpcException instead of returning an err reply.
			await Assert.ThrowsAsync<RpcException>(async () => await Inner(16001, new DData("guid", "dm0unknown")));
		});
	}
}
