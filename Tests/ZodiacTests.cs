/*
 * Checks the zodiac commands from a client session: upgrade (1751) and stele upgrade (1753) take a
 * sign id, while reset (1752) takes none. WithRole logs in a new random role, passes its guid and
 * session to the test and deletes the role's keys afterward. Tests give items with GiveBonus, then
 * check the reply's zodiac data, the items left and the same values after a relogin.
 */
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A game client raises and resets its zodiac signs through the outer listener.
	/// </summary>
	[Collection("Program")]
	public class ZodiacTests
	{
		private readonly ProgramFixture fixture;

		public ZodiacTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		private static void Close(Session session) => Game.Scene.GetComponent<NetworkComponent>().Remove(session.InstanceId);

		private static Role RoleOf(string guid) => PlayerComponent.Instance.Get(RadixHelper.UID(guid)).Role;

		/// <summary>
		/// Sends data holding only the sign id.
		/// </summary>
		private static ETTask<DData> Zodiac(Session session, ushort msgId, int id) => ProgramFixture.Command(session, msgId, new DData("id", id));

		/// <summary>
		/// Logs in as a new role, runs test on its session and removes the role's keys.
		/// </summary>
		private async Task WithRole(Func<string, Session, ETTask> test)
		{
			string guid = "zd" + Random.Shared.Next(1000000, int.MaxValue);
			try
			{
				await this.fixture.Run(async () =>
				{
					await test(guid, await this.fixture.Login(guid));
				});
			}
			finally
			{
				ProgramFixture.DeleteKeys($"{guid}:*");
			}
		}

		[Fact]
		public Task UpgradePaysEachLevelUpToTheTopAndIsSavedAcrossLogins() => WithRole(async (guid, session) =>
		{
			// Sign 1 fails on cost while nothing is held; sign 99 is unknown.
			Assert.Equal(nameof(Localize.NotEnough_Item), (await Zodiac(session, 1751, 1)).QueryString("err"));
			Assert.Equal(nameof(Localize.Data_Error), (await Zodiac(session, 1751, 99)).QueryString("err"));
			// 36 of 1201 pay for three levels and leave 1, so the three levels cost 35 together.
			RoleOf(guid).GiveBonus(1201, 36, "test");
			DData reply = null;
			for (int i = 0; i < 3; i++)
			{
				reply = await Zodiac(session, 1751, 1);
			}
			Assert.Equal(3, reply.QueryData("zodiac").QueryData("1").QueryInt("level"));
			// Level 3 is the top for sign 1.
			Assert.Equal(nameof(Localize.Zodiac_MaxLevel), (await Zodiac(session, 1751, 1)).QueryString("err"));
			Close(session);

			session = await this.fixture.Login(guid);
			Role role = RoleOf(guid);
			Assert.Equal(3, role.Profile.GetData("zodiac").QueryData("1").QueryInt("level"));
			Assert.Equal(1, role.GetItemNum(1201));
			Close(session);
		});

		[Fact]
		public Task SteleUpgradePaysTheSteleItem() => WithRole(async (guid, session) =>
		{
			// One stele raise costs 2 of 1213: 3 leave 1, too few for the next. The sign's level
			// stays 0.
			RoleOf(guid).GiveBonus(1213, 3, "test");
			DData reply = await Zodiac(session, 1753, 2);
			Assert.Equal(1, reply.QueryData("zodiac").QueryData("2").QueryInt("stele"));
			Assert.Equal(0, reply.QueryData("zodiac").QueryData("2").QueryInt("level"));
			Assert.Equal(1, RoleOf(guid).GetItemNum(1213));
			Assert.Equal(nameof(Localize.NotEnough_Item), (await Zodiac(session, 1753, 2)).QueryString("err"));
			Close(session);
		});

		[Fact]
		public Task ResetReturnsEverySignToTheStartAndGivesBackWhatItCost() => WithRole(async (guid, session) =>
		{
			Role role = RoleOf(guid);
			role.GiveBonus(1201, 15, "test");
			role.GiveBonus(1203, 5, "test");
			role.GiveBonus(1213, 2, "test");
			await Zodiac(session, 1751, 1);
			await Zodiac(session, 1751, 1);
			await Zodiac(session, 1751, 3);
			await Zodiac(session, 1753, 1);
			// The items given are spent exactly by the four raises, so the sum is 0.
			Assert.Equal(0, role.GetItemNum(1201) + role.GetItemNum(1203) + role.GetItemNum(1213));

			// Reset clears every sign and refunds the same 15, 5 and 2 that were spent.
			DData reply = await ProgramFixture.Command(session, 1752, new DData());
			Assert.Equal(0, reply.QueryData("zodiac").Count);
			DData refund = reply.QueryData("refund");
			Assert.Equal((15, 5, 2), (refund.QueryInt("1201"), refund.QueryInt("1203"), refund.QueryInt("1213")));
			Close(session);

			// After the relogin the cleared signs and refunded items are read back from storage.
			session = await this.fixture.Login(guid);
			role = RoleOf(guid);
			Assert.Equal(0, role.Profile.GetData("zodiac").Count);
			Assert.Equal((15, 5, 2), (role.GetItemNum(1201), role.GetItemNum(1203), role.GetItemNum(1213)));
			Close(session);
		});
	}
}
