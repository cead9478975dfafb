/*
 * Settles trial tower battles through command 8501 with the single-mode flag "s" always true, then
 * reads the player's items, storey, wave, rank-board scores and mailbox to see what a settlement
 * paid. Play logs the role in inside the fixture's loop and closes its session after the test
 * body. Its finally block runs even when an assertion fails: it deletes the role's keys and
 * removes the guid from the sorted set rank:25 over its own connection to the local Redis. The
 * second test also resets the server-wide maximum storey and its stored keys.
 */
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A game client settles trial tower battles (8501), which the server replays.
	/// </summary>
	[Collection("Program")]
	public class TrialTowerBattleTests
	{
		private readonly ProgramFixture fixture;

		public TrialTowerBattleTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		private static Player Player(string guid) => PlayerComponent.Instance.Get(RadixHelper.UID(guid));

		/// <summary>
		/// The role's single-mode team: one fighter.
		/// </summary>
		private static void SetTeam(Player player) => player.Profile.SetData("battleTeams", new DData(nameof(BattleType.TrialTowerSingle), BattleNodeTests.Team(3)));

		private static async ETTask<string> Settle(Session session, int level, bool isWin, int wave)
		{
			// Returns only the reply's "err" field, so a null result means the settlement was
			// accepted.
			return (await ProgramFixture.Command(session, 8501, new DData("isWin", isWin, "level", level, "wave", wave, "s", true))).QueryString("err");
		}

		private async Task Play(string guid, Func<Session, Player, ETTask> test)
		{
			try
			{
				await this.fixture.Run(async () =>
				{
					Session session = await this.fixture.Login(guid);
					await test(session, Player(guid));
					Game.Scene.GetComponent<NetworkComponent>().Remove(session.InstanceId);
				});
			}
			finally
			{
				ProgramFixture.DeleteKeys($"{guid}:*");
				// A separate connection is opened here because this cleanup runs after fixture.Run
				// has returned.
				using var redis = StackExchange.Redis.ConnectionMultiplexer.Connect("127.0.0.1:6379");
				redis.GetDatabase().SortedSetRemove("rank:25", guid);
			}
		}

		[Fact]
		public Task ReplayedBattlePaysItsWavesOnce()
		{
			string guid = "tb" + Random.Shared.Next(1000000, int.MaxValue);
			return Play(guid, async (session, player) =>
			{
				// Before SetTeam the role has no single-mode team, so even a matching claim is
				// refused with Data_Error rather than Battle_NotMatch.
				Assert.Equal(nameof(Localize.Data_Error), await Settle(session, 1, true, 11));
				SetTeam(player);
				Assert.Equal(nameof(Localize.Battle_NotMatch), await Settle(session, 2, true, 11));
				Assert.Equal(nameof(Localize.Battle_NotMatch), await Settle(session, 1, true, 10));
				Assert.Equal(nameof(Localize.Battle_NotMatch), await Settle(session, 1, false, 11));
				// None of the refused claims paid anything.
				Assert.Equal(0, player.GetItemNum(1142));

				// The fighter beats the twelve dummies of storey 1: each wave's daily reward, then storey 2.
				Assert.Null(await Settle(session, 1, true, 11));
				Assert.Equal(24, player.GetItemNum(1142));
				Assert.Equal(2, player.TrialTowerInfo.GetStorey(true));
				Assert.Equal(200, (await Redis.USER.SortedSetRangeDescendingAsync("rank:25", 1000)).Single(m => m.member == guid).score);
				// The role now stands on storey 2, so a win reported for storey 1 no longer
				// matches.
				Assert.Equal(nameof(Localize.Battle_NotMatch), await Settle(session, 1, true, 11));

				// Storey 2's fourth wave is a giant it can't beat: waves 0-2 are paid once a day.
				Assert.Equal(nameof(Localize.Battle_NotMatch), await Settle(session, 2, true, 11));
				Assert.Null(await Settle(session, 2, false, 3));
				// Reaching wave 3 of storey 2 adds 6, taking the count from 24 to 30.
				Assert.Equal(30, player.GetItemNum(1142));
				Assert.Equal(3, player.TrialTowerInfo.GetWave(true));
				Assert.Null(await Settle(session, 2, false, 3));
				// The same loss settled again on the same day adds nothing.
				Assert.Equal(30, player.GetItemNum(1142));
				// A loss reported at wave 2 is refused because the replay reaches wave 3.
				Assert.Equal(nameof(Localize.Battle_NotMatch), await Settle(session, 2, false, 2));
			});
		}

		[Fact]
		public async Task TenthArrivalOnAFifthStoreyIsMailedAndFillsTheBoard()
		{
			string guid = "tb" + Random.Shared.Next(1000000, int.MaxValue);
			try
			{
				await Play(guid, async (session, player) =>
				{
					for (int i = 0; i < 9; i++)
					{
						// Nine other members get scores 20 down to 12 on the storey-5 board, so
						// the role's arrival is the tenth.
						await Api.Rank.TryInsertAsync(25, 5, $"tbfirst{i}", 20 - i);
					}
					SetTeam(player);
					// Places the role on storey 5 at wave 0, so one win covers all of its waves.
					player.TrialTowerInfo.SetLevel(true, 5, 0);
					Assert.Null(await Settle(session, 5, true, 11));
					Assert.Equal(72, player.GetItemNum(1142));
					Assert.Equal(12, player.TrialTowerInfo.GetWave(true));
					Assert.Equal(10, await Api.Rank.QueryIndexAsync(25, 5, guid));
					Assert.Equal(512, (await Redis.USER.SortedSetRangeDescendingAsync("rank:25", 1000)).Single(m => m.member == guid).score);
					Assert.True(GameWorldSystem.CheckTrialRankMaxStorey(GameWorld.I.Game, 5, true));
					var mail = DData.RestoreJson((await Redis.USER.GetHashAllAsync(RedisMailBox.GetHashId(guid, "m"))).Values.Single());
					Assert.Equal(new[] { (1143, 2) }, mail.QueryDataArray("attach").Select(a => (a.QueryInt("id"), a.QueryInt("num"))));

					// Storey 5 is the last: winning it again moves nothing and mails nothing.
					Assert.Null(await Settle(session, 5, true, 11));
					// Still exactly one mail, the one sent by the first win.
					Assert.Single(await Redis.USER.GetHashAllAsync(RedisMailBox.GetHashId(guid, "m")));
				});
			}
			finally
			{
				await this.fixture.Run(() =>
				{
					// The maximum is reset inside the fixture's loop, where the game state is
					// changed.
					GameWorld.I.Game.Profile.TrialRankMaxStoreySingle = 0;
					return ETTask.CompletedTask;
				});
				ProgramFixture.DeleteKeys("rank:25:5");
				ProgramFixture.DeleteKeys("GameWorld:*");
			}
		}
	}
}
