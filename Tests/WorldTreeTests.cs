/*
 * Logs a new role in over a client session and checks the world tree harvest (8800) and level-up
 * (8801) commands. It sets profile values, saves and logs in again so they are read back from
 * storage. The role's keys are removed in finally. The rank:30 entry, which sits outside the
 * role's key prefix, is checked and removed directly in Redis.
 */
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A game client logs in and runs the world tree commands through the outer listener.
	/// </summary>
	[Collection("Program")]
	public class WorldTreeTests
	{
		private readonly ProgramFixture fixture;

		public WorldTreeTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		private static void Close(Session session) => Game.Scene.GetComponent<NetworkComponent>().Remove(session.InstanceId);

		[Fact]
		public async Task HarvestPaysOnceAndLevelUpPaysTheCostAcrossLogins()
		{
			string guid = "wt" + Random.Shared.Next(1000000, int.MaxValue);
			try
			{
				await this.fixture.Run(async () =>
				{
					Session session = await this.fixture.Login(guid);
					// Before any harvest the level-up is refused for lack of items.
					Assert.Equal(nameof(Localize.NotEnough_Item), (await ProgramFixture.Command(session, 8801, new DData())).QueryString("err"));

					// Harvest saved while the role was away, minus what it still owes.
					Role role = PlayerComponent.Instance.Get(RadixHelper.UID(guid)).Role;
					// The saved harvest of 15 and 10 minus the 5 still owed gives the 20 of 1166
					// checked below.
					role.Profile.WorldTreeData = new DData("a", 15, "b", 10);
					role.Profile.WorldTreeArrears = 5;
					await role.SaveAsync();
					Close(session);
					session = await this.fixture.Login(guid);

					Assert.True(ErrType.IsSuccess(await ProgramFixture.Command(session, 8800, new DData())));
					// The second harvest also succeeds, but nothing more is paid and the arrears
					// stay 0.
					Assert.True(ErrType.IsSuccess(await ProgramFixture.Command(session, 8800, new DData())));
					role = PlayerComponent.Instance.Get(RadixHelper.UID(guid)).Role;
					Assert.Equal(20, role.GetItemNum(1166));
					Assert.Equal(0, role.Profile.WorldTreeArrears);

					// Level-up spends 10 of 1166 (20 becomes 10, read after the relogin), sets the
					// power to 100 and advances task 1090 by one.
					DData up = await ProgramFixture.Command(session, 8801, new DData());
					Assert.True(ErrType.IsSuccess(up));
					Assert.Equal(38, up.QueryDataArray("extra")[0].QueryLong("value"));
					Assert.Equal(100, role.CultivateData.WorldTreePower);
					Assert.Equal(1, role.GetTaskProg(1090));
					Close(session);

					session = await this.fixture.Login(guid);
					role = PlayerComponent.Instance.Get(RadixHelper.UID(guid)).Role;
					Assert.Equal(1, role.Profile.WorldTreeLevel);
					Assert.Equal(10, role.GetItemNum(1166));
					// The 10 left are not enough for the next level.
					Assert.Equal(nameof(Localize.NotEnough_Item), (await ProgramFixture.Command(session, 8801, new DData())).QueryString("err"));
					// At level 3 the command returns Data_Error instead.
					role.Profile.WorldTreeLevel = 3;
					Assert.Equal(nameof(Localize.Data_Error), (await ProgramFixture.Command(session, 8801, new DData())).QueryString("err"));
					Close(session);
					return true;
				});
				using var redis = StackExchange.Redis.ConnectionMultiplexer.Connect("127.0.0.1:6379");
				// The ranking score equals the new level, 1.
				Assert.Equal(1, redis.GetDatabase().SortedSetScore("rank:30", guid));
				redis.GetDatabase().SortedSetRemove("rank:30", guid);
			}
			finally
			{
				ProgramFixture.DeleteKeys($"{guid}:*");
			}
		}
	}
}
