/*
 * Drives the trial tower reward commands 8502, 8504 and 8505 over a logged-in session and checks
 * item counts after each claim. Tower progress is written straight into TrialTowerInfo with
 * SetLevel instead of being reached through battles. Each test closes its session and logs in
 * again to check that claims already paid stay paid. The second test first marks the storey-5
 * single-mode board as full, then reads the saved world data. The finally blocks delete the role's
 * keys and, where it was changed, reset the server-wide maximum storey.
 */
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A game client claims trial tower rewards through the outer listener.
	/// </summary>
	[Collection("Program")]
	public class TrialTowerTests
	{
		private readonly ProgramFixture fixture;

		public TrialTowerTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		private static void Close(Session session) => Game.Scene.GetComponent<NetworkComponent>().Remove(session.InstanceId);

		private static Player Player(string guid) => PlayerComponent.Instance.Get(RadixHelper.UID(guid));

		[Fact]
		public async Task StageRewardsArePaidOnceAcrossLogins()
		{
			string guid = "tt" + Random.Shared.Next(1000000, int.MaxValue);
			try
			{
				await this.fixture.Run(async () =>
				{
					Session session = await this.fixture.Login(guid);
					// An unknown id 99 is refused by both the stage claim and the storey claim.
					Assert.Equal(nameof(Localize.Data_Error), (await ProgramFixture.Command(session, 8502, new DData("id", 99))).QueryString("err"));
					Assert.Equal(nameof(Localize.Data_Error), (await ProgramFixture.Command(session, 8504, new DData("id", 99))).QueryString("err"));

					// 8 waves of storey 1 reach its first two stages; a second claim gives nothing.
					Player player = Player(guid);
					player.TrialTowerInfo.SetLevel(true, 1, 8);
					Assert.True(ErrType.IsSuccess(await ProgramFixture.Command(session, 8502, new DData("id", 1))));
					Assert.Equal(30, player.GetItemNum(1142));
					// The repeated claim still reports success, but the count stays at 30.
					Assert.True(ErrType.IsSuccess(await ProgramFixture.Command(session, 8502, new DData("id", 1))));
					Assert.Equal(30, player.GetItemNum(1142));

					// On storey 3 after 4 waves: the rest of storey 1, all of storey 2, the first stage of 3.
					player.TrialTowerInfo.SetLevel(true, 3, 4);
					// A single claim here adds 120 of item 1142 (30 to 150) and 3 of item 1143.
					Assert.True(ErrType.IsSuccess(await ProgramFixture.Command(session, 8504, new DData("id", 1))));
					Assert.Equal(150, player.GetItemNum(1142));
					Assert.Equal(3, player.GetItemNum(1143));
					Close(session);

					session = await this.fixture.Login(guid);
					player = Player(guid);
					// Neither reply is checked; only the unchanged counts below matter.
					await ProgramFixture.Command(session, 8504, new DData("id", 1));
					await ProgramFixture.Command(session, 8502, new DData("id", 3));
					Assert.Equal(150, player.GetItemNum(1142));
					Assert.Equal(3, player.GetItemNum(1143));
					// Stage 1 of storey 3 counts as claimed after the reconnect.
					Assert.False(player.TrialTowerInfo.CanClaimReward(true, 3, 1));
					Assert.False(player.TrialTowerInfo.CanClaimReward(false, 1, 0));
					Close(session);
				});
			}
			finally
			{
				ProgramFixture.DeleteKeys($"{guid}:*");
			}
		}

		[Fact]
		public async Task ServerWideRewardOnlyAfterTheBoardIsFull()
		{
			string guid = "tr" + Random.Shared.Next(1000000, int.MaxValue);
			try
			{
				await this.fixture.Run(async () =>
				{
					Session session = await this.fixture.Login(guid);
					// Storey 4 is refused, while storey 5 is accepted but pays nothing before its
					// board is marked full.
					Assert.Equal(nameof(Localize.Data_Error), (await ProgramFixture.Command(session, 8505, new DData("storey", 4, "s", true))).QueryString("err"));
					Assert.True(ErrType.IsSuccess(await ProgramFixture.Command(session, 8505, new DData("storey", 5, "s", true))));
					Assert.Equal(0, Player(guid).GetItemNum(1142));

					// The tenth arrival fills the single-mode board of storey 5.
					GameWorldSystem.SetTrialRankMaxStorey(GameWorld.I.Game, 5, true);
					await ProgramFixture.Command(session, 8505, new DData("storey", 5, "s", true));
					await ProgramFixture.Command(session, 8505, new DData("storey", 5, "s", true));
					await ProgramFixture.Command(session, 8505, new DData("storey", 5, "s", false));
					// These three claims together, two single-mode and one with "s" false, bring
					// the total to 100.
					Assert.Equal(100, Player(guid).GetItemNum(1142));
					Close(session);

					session = await this.fixture.Login(guid);
					await ProgramFixture.Command(session, 8505, new DData("storey", 5, "s", true));
					Assert.Equal(100, Player(guid).GetItemNum(1142));
					Close(session);

					// The server-wide state is in Redis for the next start.
					GameWorldData saved = await GameplayDomain.Create<GameWorldData>(App.DistId);
					Assert.Equal(5, saved.Profile.TrialRankMaxStoreySingle);
					// Only the single-mode maximum was set; the all-mode maximum stays 0.
					Assert.Equal(0, saved.Profile.TrialRankMaxStoreyAll);
				});
			}
			finally
			{
				await this.fixture.Run(() =>
				{
					GameWorld.I.Game.Profile.TrialRankMaxStoreySingle = 0;
					return ETTask.CompletedTask;
				});
				ProgramFixture.DeleteKeys($"{guid}:*");
				ProgramFixture.DeleteKeys("GameWorld:*");
			}
		}
	}
}
