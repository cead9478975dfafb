/*
 * xUnit tests in the shared "Program" collection that log a fresh role in through the fixture,
 * send abyss commands and check the replies and item counts. Play gives each test a random guid
 * and runs it inside fixture.Run. It then drops the role's current session and, in finally,
 * deletes every Redis key matching "{guid}:*".
 */
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A game client climbs the abyss (Config/AbyssConfig) with the commands 8870-8874.
	/// </summary>
	[Collection("Program")]
	public class AbyssTests
	{
		private readonly ProgramFixture fixture;

		public AbyssTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// The args alternate key and value, in the form the DData constructor takes them.
		/// </summary>
		private static ETTask<DData> Cmd(Session session, ushort msgId, params object[] args) => ProgramFixture.Command(session, msgId, new DData(args));

		/// <summary>
		/// A refused command names its Localize key under "err".
		/// </summary>
		private static string Err(DData reply) => reply.QueryString("err");

		private async Task Play(Func<Session, string, ETTask> test)
		{
			string guid = "ab" + Random.Shared.Next(1000000, int.MaxValue);
			try
			{
				await this.fixture.Run(async () =>
				{
					Session session = await this.fixture.Login(guid);
					await test(session, guid);
					// Looks up the session through the player, so after a relogin it removes the
					// newest session, not the one first passed in.
					Game.Scene.GetComponent<NetworkComponent>().Remove(PlayerComponent.Instance.Get(RadixHelper.UID(guid)).Session.InstanceId);
					return true;
				});
			}
			finally
			{
				// Runs even when the test throws, so one failed test does not leave its keys for
				// later runs.
				ProgramFixture.DeleteKeys($"{guid}:*");
			}
		}

		[Fact]
		public Task FirstWinsPayAndEachBoxIsClaimedOnce() => Play(async (session, guid) =>
		{
			// A new role starts its run at level 1 with best 0.
			DData init = await Cmd(session, 8870);
			Assert.Equal(1, init.QueryInt("level"));
			Assert.Equal(0, init.QueryInt("best"));

			// The first win of level L pays L*10 of item 5601, so L=1 pays 10 and L=2 pays 20;
			// each win moves the run to L+1.
			for (int level = 1; level <= 2; level++)
			{
				Assert.Equal(level, (await Cmd(session, 8871, "level", level)).QueryInt("level"));
				DData balance = await Cmd(session, 8873, "level", level, "win", true);
				Assert.Equal(level * 10, balance.QueryData("bonus").QueryInt("5601"));
				Assert.Equal(level + 1, balance.QueryInt("level"));
			}
			// The level-2 box pays 1 of item 5602 once, and a second claim gives Reward_Claimed.
			// The boxes of levels 1 and 4 give Data_Error.
			Assert.Equal(1, (await Cmd(session, 8874, "level", 2)).QueryData("bonus").QueryInt("5602"));
			Assert.Equal(nameof(Localize.Reward_Claimed), Err(await Cmd(session, 8874, "level", 2)));
			Assert.Equal(nameof(Localize.Data_Error), Err(await Cmd(session, 8874, "level", 1)));
			Assert.Equal(nameof(Localize.Data_Error), Err(await Cmd(session, 8874, "level", 4)));

			// A lost battle leaves the run where it was; a new run pays a level again only past the best.
			await Cmd(session, 8871, "level", 3);
			// A loss keeps the run at level 3 and pays nothing. Settling level 3 again without a
			// new start is refused.
			DData lost = await Cmd(session, 8873, "level", 3, "win", false);
			Assert.Equal(3, lost.QueryInt("level"));
			Assert.Equal(0, lost.QueryData("bonus").Count);
			Assert.Equal(nameof(Localize.Data_Error), Err(await Cmd(session, 8873, "level", 3, "win", true)));

			Game.Scene.GetComponent<NetworkComponent>().Remove(session.InstanceId);
			// After relogin the run is back at level 1, with best 2 and box 2 listed.
			session = await this.fixture.Login(guid);
			DData again = await Cmd(session, 8870);
			Assert.Equal(1, again.QueryInt("level"));
			Assert.Equal(2, again.QueryInt("best"));
			Assert.Equal(new List<int> { 2 }, again.QueryIntList("boxes"));
			await Cmd(session, 8871, "level", 1);
			// Replaying level 1, which is below the best, pays nothing, so item 5601 stays at
			// 10+20=30.
			Assert.Equal(0, (await Cmd(session, 8873, "level", 1, "win", true)).QueryData("bonus").Count);
			Assert.Equal(30, PlayerComponent.Instance.Get(RadixHelper.UID(guid)).GetItemNum(5601));
		});

		[Fact]
		public Task OnlyTheRunsLevelStartsAndJumpGoesPastTheBest() => Play(async (session, guid) =>
		{
			// On a fresh role only level 1 may start. Settling before any start and jumping before
			// any best both fail.
			Assert.Equal(nameof(Localize.Data_Error), Err(await Cmd(session, 8871, "level", 99)));
			Assert.Equal(nameof(Localize.Data_Error), Err(await Cmd(session, 8871, "level", 2)));
			Assert.Equal(nameof(Localize.Data_Error), Err(await Cmd(session, 8873, "level", 1, "win", true)));
			Assert.Equal(nameof(Localize.Data_Error), Err(await Cmd(session, 8872)));

			for (int level = 1; level <= 3; level++)
			{
				await Cmd(session, 8871, "level", level);
				await Cmd(session, 8873, "level", level, "win", true);
			}
			await Cmd(session, 8870);
			// With levels 1 to 3 cleared, the jump lands at best+1=4 and works only once.
			// Afterwards level 1 may not start, but level 4 may.
			Assert.Equal(4, (await Cmd(session, 8872)).QueryInt("level"));
			Assert.Equal(nameof(Localize.Data_Error), Err(await Cmd(session, 8872)));
			Assert.Equal(nameof(Localize.Data_Error), Err(await Cmd(session, 8871, "level", 1)));
			Assert.Equal(4, (await Cmd(session, 8871, "level", 4)).QueryInt("level"));
		});
	}
}
