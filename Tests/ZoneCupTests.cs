/*
 * Exercises the cross-server ladder (ZoneDan) and cup (ZoneCup). Player commands go over client
 * sessions, and inner commands go to the same program as another server would send them. WithRoles
 * logs in random roles. Cleanup deletes their keys and their fields in the ladder and cup hashes,
 * then reloads both components so the shared state no longer holds them. Expectations are relative
 * to ranks read from the replies. Some tests set up cases by changing component state such as
 * BusyList, Battles and battle expiry times.
 */
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Game clients use the cross-server ladder and cup; the player commands reach the center role
	/// of the same AllServer program over its inner listener. The ladder and the cup are shared by
	/// the whole run, so the tests read ranks from the replies.
	/// </summary>
	[Collection("Program")]
	public class ZoneCupTests
	{
		private readonly ProgramFixture fixture;

		public ZoneCupTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		private static void Close(Session session) => Game.Scene.GetComponent<NetworkComponent>().Remove(session.InstanceId);

		private static Role RoleOf(string guid) => PlayerComponent.Instance.Get(RadixHelper.UID(guid)).Role;

		private static string Err(DData reply) => reply.QueryString("err");

		private static ETTask<DData> Command(Session session, ushort msgId, DData args = null) => ProgramFixture.Command(session, msgId, args ?? new DData());

		private ETTask<DData> Inner(ushort msgId, DData args) => InnerCommand.Send(this.fixture.InnerAddress, msgId, args);

		/// <summary>
		/// Logs in count new roles, runs test and removes the roles' keys and their ladder and cup
		/// entries.
		/// </summary>
		private async Task WithRoles(string prefix, int count, Func<string[], Session[], ETTask> test)
		{
			// The prefix and random suffix keep these roles apart from others on the shared
			// ladder.
			string[] guids = Enumerable.Range(0, count).Select(_ => prefix + Random.Shared.Next(1000000, int.MaxValue)).ToArray();
			try
			{
				await this.fixture.Run(async () =>
				{
					var sessions = new Session[count];
					for (int i = 0; i < count; i++)
					{
						sessions[i] = await this.fixture.Login(guids[i]);
					}
					await test(guids, sessions);
					foreach (Session session in sessions)
					{
						Close(session);
					}
				});
			}
			finally
			{
				using var redis = StackExchange.Redis.ConnectionMultiplexer.Connect("127.0.0.1:6379");
				foreach (string guid in guids)
				{
					ProgramFixture.DeleteKeys($"{guid}:*");
					// Each guid is a field of the ladder hash and of both cup hashes.
					foreach (string hash in new[] { "ZoneDan:1:p2", "ZoneCup:1:p2", "ZoneCup:1:p3" })
					{
						redis.GetDatabase().HashDelete(hash, guid);
					}
				}
				// The ladder and the cup are read again without them.
				await this.fixture.Run(async () =>
				{
					await ZoneDanComponentSystem.LoadAsync(ZoneDanComponent.Instance);
					await ZoneCupComponentSystem.LoadAsync(ZoneCupComponent.Instance);
				});
			}
		}

		[Fact]
		public Task LadderMatesTheNearestMemberAboveAndABattleOverSwapsTheRanks() => WithRoles("zd", 3, async (guids, s) =>
		{
			// A role not on the ladder cannot be matched, whether it asks from its session or
			// through inner 9202.
			Assert.Equal(Localize.ZoneDan_NotJoin, Err(await Command(s[2], 8201)));
			Assert.Equal(Localize.ZoneDan_NotJoin, Err(await Inner(9202, new DData("id", guids[2]))));
			// 8200 joins the ladder and returns the rank. Joining in turn puts B directly below A.
			int rankA = (await Command(s[0], 8200, new DData("team", new DData("name", "A")))).QueryInt("rank");
			int rankB = (await Command(s[1], 8200)).QueryInt("rank");
			Assert.Equal(rankA + 1, rankB);

			// B is matched with A, the nearest member above, in a battle kept under battleno with
			// A's team name.
			DData mate = await Command(s[1], 8201);
			Assert.Equal((guids[0], rankA), (mate.QueryString("def"), mate.QueryInt("defRank")));
			Assert.Equal("A", ZoneDanComponent.Instance.Battles[mate.QueryLong("battleno")].DefName);
			// Both sides are busy until the battle ends.
			Assert.Equal(Localize.ZoneDan_Busy, Err(await Command(s[0], 8201)));
			Assert.Equal(Localize.ZoneDan_Busy, Err(await Command(s[1], 8201)));

			// The battle's result comes from another server, as a battle server would send it.
			DData over = await Inner(9204, new DData("id", guids[1], "battleno", mate.QueryLong("battleno"), "res", 1, "acttype", 0));
			// B wins (res 1): B takes rankA and A drops to rankB, and the reply gives B's new and
			// old ranks.
			Assert.Equal((rankA, rankB), (over.QueryInt("rank"), over.QueryInt("oldRank")));
			Assert.Equal(rankB, (await Inner(9201, new DData("id", guids[0]))).QueryInt("rank"));
			// Reporting the same battle again is refused.
			Assert.Equal(Localize.Data_Error, Err(await Inner(9204, new DData("id", guids[1], "battleno", mate.QueryLong("battleno"), "res", 1))));

			// A lost battle moves nobody; A, now below, meets B above it.
			mate = await Command(s[0], 8201);
			Assert.Equal(guids[1], mate.QueryString("def"));
			// res 0 leaves A at rankB.
			over = await Inner(9204, new DData("id", guids[0], "battleno", mate.QueryLong("battleno"), "res", 0));
			Assert.Equal(rankB, over.QueryInt("rank"));

			// Read fresh from storage, B has rank and best rankA, while A sits at rankB but keeps
			// best rankA.
			ZoneDan stored = await GameplayDomain.Create<ZoneDan>(App.AppId);
			Assert.Equal((rankA, rankA), (stored.Members.GetMember(guids[1]).Rank, stored.Members.GetMember(guids[1]).Best));
			Assert.Equal((rankB, rankA), (stored.Members.GetMember(guids[0]).Rank, stored.Members.GetMember(guids[0]).Best));
		});

		[Fact]
		public Task OnlyTheFirstMeetsThoseBelow() => WithRoles("zd", 4, async (guids, s) =>
		{
			// rank ends as the last role's, so the four hold rank - 3 to rank.
			int rank = 0;
			foreach (Session session in s)
			{
				rank = (await Command(session, 8200)).QueryInt("rank");
			}
			// Those above the four, if the ladder has any, are held busy as the first two will be.
			HashSet<string> busy = ZoneDanComponent.Instance.BusyList;
			string[] above = ZoneDanComponent.Instance.Data.Members.Members.Where(m => m.Rank < rank - 3).Select(m => m.Guid).ToArray();
			// Everyone above the four is marked busy, so the first of the four is the only free
			// target above the second.
			busy.UnionWith(above);
			Assert.Equal(guids[0], (await Command(s[1], 8201)).QueryString("def"));
			// The third finds the first two in battle and the rest busy.
			Assert.Equal(Localize.ZoneDan_Busy, Err(await Command(s[2], 8201)));
			// Removes the added members again.
			busy.ExceptWith(above);
		});

		[Fact]
		public Task ABattleEndsWhenRemovedOrExpired() => WithRoles("zd", 2, async (guids, s) =>
		{
			await Command(s[0], 8200);
			await Command(s[1], 8200);
			DData mate = await Command(s[1], 8201);
			// Removing one side keeps B busy; only after B is removed as well can B match again.
			await Inner(9203, new DData("id", guids[0], "battleno", mate.QueryLong("battleno")));
			Assert.Equal(Localize.ZoneDan_Busy, Err(await Command(s[1], 8201)));
			await Inner(9203, new DData("id", guids[1], "battleno", mate.QueryLong("battleno")));
			mate = await Command(s[1], 8201);
			Assert.Equal(guids[0], mate.QueryString("def"));

			// With ExpiredTime 0 the battle expires. The loop polls up to 100 times every 50 ms,
			// five seconds, until B is no longer busy.
			ZoneDanComponent.Instance.Battles[mate.QueryLong("battleno")].ExpiredTime = 0;
			for (int i = 0; i < 100 && ZoneDanComponent.Instance.BusyList.Contains(guids[1]); i++)
			{
				await Task.Delay(50);
			}
			Assert.False(ZoneDanComponent.Instance.Battles.ContainsKey(mate.QueryLong("battleno")));
			Assert.Equal(guids[0], (await Command(s[1], 8201)).QueryString("def"));
		});

		[Fact]
		public Task LadderRewardsPayOnce() => WithRoles("zd", 2, async (guids, s) =>
		{
			// 8203 claims the daily ladder reward: refused before joining, and Data_Error before
			// any settle.
			Assert.Equal(Localize.ZoneDan_NotJoin, Err(await Command(s[1], 8203)));
			int rank = (await Command(s[0], 8200)).QueryInt("rank");
			Assert.Equal(Localize.Data_Error, Err(await Command(s[0], 8203)));

			// After Settle the claim returns the rank and pays some of 1401; a second claim is
			// refused.
			await ZoneDanComponentSystem.Settle(ZoneDanComponent.Instance);
			Assert.Equal(rank, (await Command(s[0], 8203)).QueryInt("rank"));
			long daily = RoleOf(guids[0]).GetItemNum(1401);
			Assert.True(daily > 0);
			Assert.Equal(Localize.Reward_Claimed, Err(await Command(s[0], 8203)));

			// 8204 pays once per id: id 21 adds 50 of 1401, and id 3 is Data_Error.
			Assert.True(ErrType.IsSuccess(await Command(s[0], 8204, new DData("id", 21))));
			Assert.Equal(Localize.Reward_Claimed, Err(await Command(s[0], 8204, new DData("id", 21))));
			Assert.Equal(Localize.Data_Error, Err(await Command(s[0], 8204, new DData("id", 3))));
			Assert.Equal(daily + 50, RoleOf(guids[0]).GetItemNum(1401));

			// 8202 counts 1, 2 and 3, then reports claimed; the 30 of 1402 make 10 per claim.
			for (int i = 1; i <= 3; i++)
			{
				Assert.Equal(i, (await Command(s[1], 8202)).QueryInt("num"));
			}
			Assert.Equal(Localize.Reward_Claimed, Err(await Command(s[1], 8202)));
			Assert.Equal(30, RoleOf(guids[1]).GetItemNum(1402));
		});

		[Fact]
		public Task CupVotesArePaidAndTheStoredCupAnswers() => WithRoles("zc", 3, async (guids, s) =>
		{
			await Command(s[0], 8200, new DData("team", new DData("name", "A")));
			await Command(s[1], 8200);
			ZoneCup cup = ZoneCupComponent.Instance.Data;
			// Reset builds the cup from the ladder: a role's cup No equals its ladder rank, and
			// the cup version matches CupMatchComponent's.
			await ZoneCupComponentSystem.Reset(ZoneCupComponent.Instance);
			Assert.Equal(cup.Profile.Version, CupMatchComponent.Instance.Version);
			ZoneCupMember a = cup.Members.GetMember(guids[0]);
			Assert.Equal(ZoneDanComponent.Instance.Data.Members.GetMember(guids[0]).Rank, a.No);

			DData open = await Command(s[2], 8251);
			Assert.Equal(1, open.QueryInt("round"));
			// A vote of 4 needs 4 vote items. Once 10 are given, it raises vote1 by 4 and leaves
			// 6.
			Assert.Equal(Localize.NotEnough_Item, Err(await Command(s[2], 8250, new DData("target", 1, "num", 4))));
			RoleOf(guids[2]).GiveBonus(CommonConfig.ZoneCupVoteItem, 10, "test");
			DData vote = await Command(s[2], 8250, new DData("target", 1, "num", 4));
			Assert.Equal(open.QueryInt("vote1") + 4, vote.QueryInt("vote1"));
			// A second vote in the round is refused, and 8252 reports the 4 placed.
			Assert.Equal(Localize.ZoneCup_Voted, Err(await Command(s[2], 8250, new DData("target", 2, "num", 1))));
			Assert.Equal(4, (await Command(s[2], 8252)).QueryInt("num"));
			Assert.Equal(6, RoleOf(guids[2]).GetItemNum(CommonConfig.ZoneCupVoteItem));

			DData next = await Command(s[0], 8256);
			// Playing round 1 settles the vote. If target 1 won, 8 are paid on top of the 6 left,
			// making 14; otherwise 6 remain.
			await ZoneCupComponentSystem.PlayRound(ZoneCupComponent.Instance, 1);
			int winner = cup.VoteMatches.GetMatch(1).Winner;
			Assert.Equal(winner == 1 ? 14 : 6, RoleOf(guids[2]).GetItemNum(CommonConfig.ZoneCupVoteItem));
			Assert.NotEqual(1, (await Command(s[2], 8251)).QueryInt("round"));

			// 8254 lists A's single match. Its opponent is the one 8256 announced before the
			// round, or empty when there was none, and the score is wins times ZoneCupWinScore.
			DData mine = await Command(s[0], 8254);
			DData played = mine.QueryDataArray("list").Single();
			Assert.Equal(next.QueryData("opponent")?.QueryString("guid") ?? "", played.QueryString("opponent"));
			Assert.Equal(played.QueryInt("win") * CommonConfig.ZoneCupWinScore, mine.QueryInt("score"));
			Assert.Equal(mine.QueryInt("score"), RoleOf(guids[0]).Profile.GetData("zonecup").QueryData("cup").QueryInt("score"));
			// Groups hold 16 Nos each; for example No 17 gives (17 - 1) / 16 = group 1.
			DData group = await Command(s[0], 8253, new DData("group", (a.No - 1) / 16));
			Assert.Contains(group.QueryDataArray("list"), m => m.QueryString("guid") == guids[0] && m.QueryData("team").QueryString("name") == "A");
			Assert.Equal(2, (await Command(s[0], 8256)).QueryInt("round"));
			// 8255 renames A's team, and a role outside the cup gets Data_Error.
			Assert.Equal("B", (await Command(s[0], 8255, new DData("team", new DData("name", "B")))).QueryData("team").QueryString("name"));
			Assert.Equal(Localize.Data_Error, Err(await Command(s[2], 8255)));
			Assert.Contains((await Command(s[2], 8257)).QueryDataArray("list"), m => m.QueryString("guid") == guids[0]);

			// Read fresh from storage, the cup keeps state 1, the winner, the new team name and
			// A's score.
			ZoneCup stored = await GameplayDomain.Create<ZoneCup>(App.AppId);
			Assert.Equal((1, winner), (stored.Profile.State, stored.VoteMatches.GetMatch(1).Winner));
			Assert.Equal("B", stored.Members.GetMember(guids[0]).Team.QueryString("name"));
			Assert.Equal(a.Score, stored.Members.GetMember(guids[0]).Score);

			// A new cup forgets the old cup's votes.
			await ZoneCupComponentSystem.Reset(ZoneCupComponent.Instance);
			// After the new cup the voter's count is 0, both in the reply and in storage.
			Assert.Equal(0, (await Command(s[2], 8252)).QueryInt("num"));
			Assert.Equal((0, 0), (await GameplayDomain.Create<ZoneCup>(App.AppId)).VoteUsers.GetVote(guids[2]));
		});

		[Fact]
		public Task ARoundMissedIsPlayedAtTheNextRoundsNode() => WithRoles("zc", 2, async (guids, s) =>
		{
			await Command(s[0], 8200);
			await Command(s[1], 8200);
			ZoneCupComponent self = ZoneCupComponent.Instance;
			await ZoneCupComponentSystem.Reset(self);
			// Round 1's node was missed: round 2's node plays round 1, and round 2 is next.
			await ZoneCupComponentSystem.PlayRound(self, 2);
			// Reloading shows that state 1 was stored, and the next round is 2.
			await ZoneCupComponentSystem.LoadAsync(self);
			Assert.Equal(1, self.Data.Profile.State);
			Assert.Equal(2, (await Command(s[0], 8256)).QueryInt("round"));
		});

		[Fact]
		public Task VoteResultReachesAnOfflineRoleOncePerCup() => WithRoles("zc", 1, async (guids, s) =>
		{
			await Command(s[0], 8202);
			Close(s[0]);
			// 9216 pays the move to an offline role once: 8 the first time, then 0 at the same
			// version.
			var result = new DData("roleid", guids[0], "ssid", 3, "result", 1, "move", 8);
			Assert.Equal(8, (await Inner(9216, result)).QueryInt("paid"));
			Assert.Equal(0, (await Inner(9216, result)).QueryInt("paid"));
			long version = CupMatchComponent.Instance.Version + 1;
			// 9221 raises the version, so the same result pays 8 again.
			await Inner(9221, new DData("ver", version));
			Assert.Equal(8, (await Inner(9216, result)).QueryInt("paid"));
			// Zeroing the version and reloading shows the raised version was stored.
			CupMatchComponent.Instance.Version = 0;
			await CupMatchSystem.LoadAsync(CupMatchComponent.Instance);
			Assert.Equal(version, CupMatchComponent.Instance.Version);
			// An unknown role id makes the inner call throw RpcException.
			await Assert.ThrowsAsync<RpcException>(async () => await Inner(9216, new DData("roleid", "zc0unknown", "ssid", 3)));

			s[0] = await this.fixture.Login(guids[0]);
			// Both payments of 8 reach the role at its next login, making 16.
			Assert.Equal(16, RoleOf(guids[0]).GetItemNum(CommonConfig.ZoneCupVoteItem));
		});
	}
}
