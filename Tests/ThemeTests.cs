using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Game clients meet the activities of Config/Theme at login, make progress through the program's
	/// own commands, charges and pushes and claim through the theme commands 1860-1862.
	/// </summary>
	[Collection("Program")]
	public class ThemeTests
	{
		private readonly ProgramFixture fixture;

		public ThemeTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		private static string NewGuid() => "th" + Random.Shared.Next(1000000, int.MaxValue);

		private static Role RoleOf(string guid) => PlayerComponent.Instance.Get(RadixHelper.UID(guid)).Role;

		private static ETTask<DData> Claim(Session session, int id, int no) => ProgramFixture.Command(session, 1860, new DData("id", id, "no", no));

		private static ETTask<DData> ClaimTask(Session session, int id, int task) => ProgramFixture.Command(session, 1861, new DData("id", id, "task", task));

		private static string Err(DData reply) => reply.QueryString("err");

		/// <summary>
		/// The items a successful claim gave, {itemId: amount}.
		/// </summary>
		private static DData Bonus(DData reply)
		{
			Assert.True(ErrType.IsSuccess(reply), reply.ToString());
			return reply.QueryData("bonus");
		}

		/// <summary>
		/// Logs the role in again (its saved state), so its themes are refreshed at login.
		/// </summary>
		private async ETTask<Session> Relogin(Session session, string guid)
		{
			await RoleOf(guid).SaveAsync();
			Game.Scene.GetComponent<NetworkComponent>().Remove(session.InstanceId);
			return await this.fixture.Login(guid);
		}

		/// <summary>
		/// The attachments of each mail in the role's personal mailbox, oldest first, as {itemId: amount}.
		/// </summary>
		private static async ETTask<List<DData>> Mails(string guid)
		{
			var mails = await Redis.USER.GetHashAllAsync(RedisMailBox.GetHashId(guid, "m"));
			return mails.OrderBy(kv => int.Parse(kv.Key)).Select(kv =>
			{
				var attach = new DData();
				foreach (DData item in DData.RestoreJson(kv.Value).QueryDataArray("attach"))
				{
					attach.SetInt(item.QueryInt("id").ToString(), item.QueryInt("num"));
				}
				return attach;
			}).ToList();
		}

		private async Task Play(Func<Session, string, ETTask> test, params string[] guids)
		{
			try
			{
				await this.fixture.Run(async () =>
				{
					try
					{
						await test(await this.fixture.Login(guids[0]), guids[0]);
					}
					finally
					{
						foreach (string guid in guids)
						{
							Session session = PlayerComponent.Instance.Get(RadixHelper.UID(guid))?.Session;
							session?.Network.Remove(session.InstanceId);
						}
					}
					return true;
				});
			}
			finally
			{
				foreach (string guid in guids)
				{
					ProgramFixture.DeleteKeys($"{guid}:*");
				}
				ProgramFixture.DeleteKeys("ThemeRush:*");
			}
		}

		/// <summary>
		/// The training camp scores pushed to the role (tasks 1130 and 1129), run at its next login.
		/// </summary>
		private static ETTask PushTrainScores(string guid, int s, int f) => PushHandlerTests.Push(guid, 1, nameof(TrainBalanceResult), new DData("s", s, "f", f));

		[Fact]
		public Task ShapeForgeClaimsOnWorldTreeProgressAndMailsAnEndedRun() => Play(async (session, guid) =>
		{
			Role role = RoleOf(guid);
			Assert.NotNull(role.GetTheme(2112));
			Assert.Null(role.GetTheme(2119));
			Assert.Equal(0, Bonus(await Claim(session, 2112, 1)).Count);

			role.GiveBonus(1166, 10, "test");
			Assert.True(ErrType.IsSuccess(await ProgramFixture.Command(session, 8801, new DData())));
			Assert.Equal(1, Bonus(await Claim(session, 2112, 1)).QueryInt("5203"));
			Assert.Equal(0, Bonus(await Claim(session, 2112, 1)).Count);
			Assert.Equal(0, Bonus(await Claim(session, 2112, 3)).Count);
			Assert.Equal(1, role.GetItemNum(5203));

			// The role met the 2024 run of the closed activity 2119 and reached 3.
			role.Themes.New("2119", new DData("id", 2119, "type", 2102, "start", 1704067200L, "end", 1704153600L, "prog", 3));
			session = await this.Relogin(session, guid);
			Assert.Null(RoleOf(guid).GetTheme(2119));
			Assert.Equal(7, (await Mails(guid)).Single().QueryInt("5203"));
			Assert.Equal("Activity_Expired", Err(await Claim(session, 2119, 1)));
			Assert.Equal(nameof(Localize.Data_Error), Err(await Claim(session, 9999, 1)));
		}, NewGuid());

		[Fact]
		public Task RushRowsFollowOwnProgressAndTasksTheServerWide()
		{
			string other = NewGuid();
			return Play(async (session, guid) =>
			{
				var module = ThemeComponent.Instance.GetModule<ThemeRushModule>("ThemeRush");
				module.GetWorking(2111).ProgValue = 0;
				Assert.Equal("Activity_RushNone", Err(await ClaimTask(session, 2111, 1)));

				// Charges are the progress: 2 of the role's own, 12 server-wide.
				Billing.MarkPaid(guid, 2);
				session = await this.Relogin(session, guid);
				Billing.MarkPaid(other, 10);
				await this.fixture.Login(other);
				Assert.Equal(12, module.GetWorking(2111).ProgValue);

				Assert.Equal(nameof(Localize.Data_Error), Err(await Claim(session, 2111, 2)));
				Assert.Equal(1, Bonus(await Claim(session, 2111, 1)).QueryInt("5201"));
				Assert.Equal(nameof(Localize.Data_Error), Err(await Claim(session, 2111, 1)));
				Assert.Equal(1, Bonus(await ClaimTask(session, 2111, 1)).QueryInt("5202"));
				Assert.Equal(12, RoleOf(guid).GetTheme(2111).ShareProgValue);
				Assert.Equal(nameof(Localize.Data_Error), Err(await ClaimTask(session, 2111, 2)));
				Assert.Equal(12, DData.RestoreJson(await Redis.USER.GetHashAsync(module.Name, module.GetWorking(2111).Index)).QueryInt("prog"));
			}, NewGuid(), other);
		}

		[Fact]
		public Task ShopLevelTaskBuysThenClaimsEveryFinishedTask() => Play(async (session, guid) =>
		{
			DData Shop(int num) => new DData("id", 2113, "no", 1, "num", num);
			Assert.Equal(nameof(Localize.NotEnough_Item), Err(await ProgramFixture.Command(session, 1862, Shop(2))));

			RoleOf(guid).GiveBonus(5204, 30, "test");
			DData bonus = Bonus(await ProgramFixture.Command(session, 1862, Shop(2)));
			Assert.Equal(2, bonus.QueryInt("5205"));
			Assert.Equal(3, bonus.QueryInt("5206"));
			Assert.Equal(4, Bonus(await ProgramFixture.Command(session, 1862, Shop(1))).QueryInt("5206"));
			Assert.Equal(0, RoleOf(guid).GetItemNum(5204));
			Assert.Equal(nameof(Localize.Data_Error), Err(await ClaimTask(session, 2113, 3)));
		}, NewGuid());

		[Fact]
		public Task SpringOutingWishMailsTheRowAChargeChoseAtStepAndAtTheEnd() => Play(async (session, guid) =>
		{
			Billing.MarkPaid(guid, 6);
			session = await this.Relogin(session, guid);
			var wish = (SpringOutingWish)RoleOf(guid).GetTheme(2114);
			Assert.Equal(6, RoleOf(guid).GetTaskProg(Role.ChargeTask));
			Assert.Equal(2, wish.SelectBonus);
			Assert.Equal(nameof(Localize.Data_Error), Err(await Claim(session, 2114, 1)));
			Assert.Equal(0, RoleOf(guid).GetItemNum(5207));

			wish.StepDay -= 86400;
			session = await this.Relogin(session, guid);
			Assert.Equal(1, (await Mails(guid)).Single().QueryInt("5207"));
			Assert.Equal(0, ((SpringOutingWish)RoleOf(guid).GetTheme(2114)).SelectBonus);

			Billing.MarkPaid(guid, 1);
			session = await this.Relogin(session, guid);
			RoleOf(guid).GetTheme(2114).Set("end", DateMgr.Game.Now);
			session = await this.Relogin(session, guid);
			Assert.Equal(2, (await Mails(guid)).Count);
			Assert.Equal(0, ((SpringOutingWish)RoleOf(guid).GetTheme(2114)).SelectBonus);
		}, NewGuid());

		[Fact]
		public Task StepChargeKeepsTheClaimedTask() => Play(async (session, guid) =>
		{
			Billing.MarkPaid(guid, 30);
			session = await this.Relogin(session, guid);
			Assert.Equal(nameof(Localize.Data_Error), Err(await ClaimTask(session, 2115, 2)));
			Assert.Equal(1, Bonus(await ClaimTask(session, 2115, 1)).QueryInt("5208"));
			Assert.Equal(nameof(Localize.Data_Error), Err(await ClaimTask(session, 2115, 1)));
			Assert.Equal(1, RoleOf(guid).GetTheme(2115).ProgValue2);
		}, NewGuid());

		[Fact]
		public Task TaskRoutesProgressByArgTypeAndDataKeyAndMailsDailyTasksAtTheNewDay() => Play(async (session, guid) =>
		{
			// Camp scores (arg 0) finish daily task 1 and meet task 2's TaskArg 0, not task 3's 5; a
			// charge of 2 is the one counter of tasks 4 and 5.
			await PushTrainScores(guid, 2, 1);
			Billing.MarkPaid(guid, 2);
			session = await this.Relogin(session, guid);
			Assert.Equal(2, Bonus(await ClaimTask(session, 2116, 2)).QueryInt("5209"));
			Assert.Equal(nameof(Localize.Data_Error), Err(await ClaimTask(session, 2116, 3)));
			Assert.Equal(8, Bonus(await ClaimTask(session, 2116, 4)).QueryInt("5209"));
			Assert.Equal(16, Bonus(await ClaimTask(session, 2116, 5)).QueryInt("5209"));

			// The daily task left unclaimed is mailed when the game day turns, then starts again.
			Theme theme = RoleOf(guid).GetTheme(2116);
			theme.StepDay -= 86400;
			Game.EventSystem.Run("Hourly", DateMgr.Game.Now, 0);
			Assert.Equal(1, (await Mails(guid)).Last().QueryInt("5209"));
			Assert.Equal(0, theme.GetTaskProg(1));
			Assert.Equal(nameof(Localize.Data_Error), Err(await ClaimTask(session, 2116, 1)));
		}, NewGuid());

		[Fact]
		public Task TaskGroupCountsOneCounterPerTaskType() => Play(async (session, guid) =>
		{
			// Tasks 1 and 2 count the 3 of task type 1130 only, task 3 the 1 of 1129.
			await PushTrainScores(guid, 3, 1);
			session = await this.Relogin(session, guid);
			Assert.Equal(1, Bonus(await ClaimTask(session, 2117, 1)).QueryInt("5210"));
			Assert.Equal(nameof(Localize.Data_Error), Err(await ClaimTask(session, 2117, 2)));
			Assert.Equal(4, Bonus(await ClaimTask(session, 2117, 3)).QueryInt("5210"));
		}, NewGuid());

		[Fact]
		public Task TaskTrainClaimsAGroupAndMailsTheOpenGroupsAtTheEnd() => Play(async (session, guid) =>
		{
			// Task 4 (type 34, met by the run's progress) is claimed on its own, once it is finished and only once.
			Assert.Equal(nameof(Localize.Data_Error), Err(await ClaimTask(session, 2118, 4)));
			await PushTrainScores(guid, 1, 1);
			session = await this.Relogin(session, guid);
			Assert.Equal(3, Bonus(await ClaimTask(session, 2118, 1)).QueryInt("5212"));
			Assert.Equal(32, Bonus(await ClaimTask(session, 2118, 4)).QueryInt("5212"));
			Assert.Equal(nameof(Localize.Data_Error), Err(await ClaimTask(session, 2118, 4)));

			// The run began yesterday and has just ended: groups 1 and 2 are open, 3 is not (mail 0 is the camp's).
			Theme theme = RoleOf(guid).GetTheme(2118);
			theme.Set("start", (long)DateMgr.Game.GetDayStartTime() - 86400);
			theme.Set("end", DateMgr.Game.Now);
			session = await this.Relogin(session, guid);
			List<DData> mails = await Mails(guid);
			Assert.Equal(1, mails[1].QueryInt("5211"));
			Assert.Equal(8, mails[2].QueryInt("5212"));
			Assert.Equal(3, mails.Count);
		}, NewGuid());
	}
}
