/*
 * Verifies the one-time repairs a role receives when loaded at login, under each publisher
 * setting. Play sets App.Publisher on the game thread for one test and sets it back to "None",
 * then deletes the guid's keys and its members in the rank sets the repairs write. Each test
 * stores a role in a state the repairs act on with Store, logs in and out with Login to run them
 * and read back the saved role, then checks mails, ranks, shops and the fixed flags. A second
 * login then shows that the repairs change nothing more. Store, Mails and Attach are also used by
 * PushHandlerTests.
 */
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A role's one-time repairs run when it is loaded at login, the list of the --Publisher
	/// option (RepairNone by default); a second login repairs nothing.
	/// </summary>
	[Collection("Program")]
	public class RepairTests
	{
		private readonly ProgramFixture fixture;

		public RepairTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Runs test as publisher's server on a role guid of its own.
		/// </summary>
		private async Task Play(string publisher, Func<string, ETTask> test)
		{
			// The prefix and random number keep this run's keys apart from other tests sharing the
			// same Redis.
			string guid = "rp" + Random.Shared.Next(1000000, int.MaxValue);
			try
			{
				await this.fixture.Run(async () =>
				{
					App.Publisher = publisher;
					try
					{
						await test(guid);
					}
					finally
					{
						// Publisher is global and read by the repairs, so it goes back to the
						// default even when test throws.
						App.Publisher = "None";
					}
					return true;
				});
			}
			finally
			{
				ProgramFixture.DeleteKeys($"{guid}:*");
				using var redis = StackExchange.Redis.ConnectionMultiplexer.Connect("127.0.0.1:6379");
				// The guid's own keys go by pattern, but rank sets are shared by all roles, so
				// only this guid's member is removed from each.
				foreach (string rank in new[] { "rank:25", "rank:26", $"rank:1124:{Kuroshio(1124)}", $"rank:1135:{Kuroshio(1135)}" })
				{
					redis.GetDatabase().SortedSetRemove(rank, guid);
				}
			}
		}

		/// <summary>
		/// The role as stored after change.
		/// </summary>
		internal static async ETTask Store(string guid, Action<Role> change)
		{
			// The role is loaded first, so the change is made on top of what is already stored
			// before it is saved back.
			Role role = await Role.LoadAsync(guid);
			change(role);
			await role.SaveAsync();
		}

		/// <summary>
		/// Logs the role in and out; the role as saved at that login.
		/// </summary>
		private async ETTask<Role> Login(string guid)
		{
			Session session = await this.fixture.Login(guid);
			// Removing the session ends the login; the role is then reloaded from storage, so
			// assertions see what was saved rather than the copy in memory.
			Game.Scene.GetComponent<NetworkComponent>().Remove(session.InstanceId);
			return await Role.LoadAsync(guid);
		}

		/// <summary>
		/// The rank key of each such theme ends with its RankDate, so cleanup and Score build keys
		/// the same way.
		/// </summary>
		private static int Kuroshio(int id) => ThemeComponent.Instance.GetHandler<Theme_Kuroshio>(id).RankDate;

		internal static async ETTask<List<DData>> Mails(string guid)
		{
			var mails = await Redis.USER.GetHashAllAsync(RedisMailBox.GetHashId(guid, "m"));
			// Mail fields are numeric strings; ordering them as ints keeps "10" after "9".
			return mails.OrderBy(kv => int.Parse(kv.Key)).Select(kv => DData.RestoreJson(kv.Value)).ToList();
		}

		/// <summary>
		/// Joins each attachment as id x num with commas, so two items become, for example,
		/// "1135x3,1136x2".
		/// </summary>
		internal static string Attach(DData mail) => string.Join(",", mail.QueryDataList("attach").Select(a => $"{a.QueryInt("id")}x{a.QueryInt("num")}"));

		private static async ETTask<double?> Score(string key, string guid)
		{
			// Reads up to 100000 leaders and returns the guid's score, or null when it is not
			// among them.
			var top = await Redis.USER.SortedSetRangeDescendingAsync(key, 100000);
			return top.Where(e => e.member == guid).Select(e => (double?)e.score).FirstOrDefault();
		}

		private static void Bought(Role role, eShopIndex shop, int good, int count) => role.Shops.Get((int)shop).CostBuyItem(good, count);

		private static void Unlock(Role role, params eUnlockType[] types)
		{
			foreach (eUnlockType type in types)
			{
				role.SetUnlock((int)type, true);
			}
		}

		/// <summary>
		/// The fixed start and end times and progl2, the damage, are what the repairs are expected
		/// to put on that theme's rank.
		/// </summary>
		private static void Kuroshio(Role role, int id, long damage) =>
			role.Themes.New(id.ToString(), new DData("id", id, "type", 2109, "start", 1704067200L, "end", 1704153600L, "progl2", damage));

		[Fact]
		public Task NoneRepairsOnceByDefault() => Play("None", async guid =>
		{
			await Store(guid, role =>
			{
				role.UnitContainer.New("1001", new DData("id", 14004));
				role.Profile.SetData("abyss", new DData("best", 4, "boxes", new List<int> { 2 }));
				new TrialTowerInfo(role.Profile).SetLevel(true, 3, 2);
				Kuroshio(role, 1135, 5000);
				Unlock(role, eUnlockType.Race, eUnlockType.ZoneCup);
				Bought(role, eShopIndex.Race, 1, 3);
				Bought(role, eShopIndex.ZoneCup, 1, 2);
				role.Profile.SetData("tacticalTrial", new DData("x", 1));
			});
			Role repaired = await this.Login(guid);
			List<DData> mails = await Mails(guid);
			Assert.Equal(new[] { "5804x1", "5602x2" }, mails.Select(Attach));
			Assert.Equal("英魂大陆奖励补发", mails[1].QueryString("title"));
			// The boxes list gains 4, the best level stored above, after the 2 already present.
			Assert.Equal(new List<int> { 2, 4 }, repaired.Profile.GetData("abyss").QueryIntList("boxes"));
			// The trial tower level stored above is expected to score 302 on rank 25, while rank
			// 26 gets no entry.
			Assert.Equal(302, await Score("rank:25", guid));
			Assert.Null(await Score("rank:26", guid));
			Assert.Equal(5000, await Score($"rank:1135:{Kuroshio(1135)}", guid));
			Assert.Equal(0, repaired.Shops.Get((int)eShopIndex.Race).GetItemCount(1));
			Assert.Equal(0, repaired.Shops.Get((int)eShopIndex.ZoneCup).GetItemCount(1));
			Assert.Equal(0, repaired.Profile.GetData("tacticalTrial").Count);
			// Every listed key is marked fixed after one login, while key 40 stays unmarked.
			Assert.All(new[] { 39, 41, 42, 43, 44, 45, 47, 48, 49, 51, 52, 53, 54, 55, 56 }, key => Assert.True(repaired.SerProfile.CheckFixed(key)));
			Assert.False(repaired.SerProfile.CheckFixed(40));

			// Loaded again: what the repairs would change stays as it is.
			await Store(guid, role =>
			{
				// A new Race purchase of 4 and a raised abyss best are stored to show that the
				// repairs already marked leave them alone.
				Bought(role, eShopIndex.Race, 1, 4);
				role.Profile.SetData("abyss", new DData("best", 5, "boxes", new List<int> { 2, 4 }));
			});
			repaired = await this.Login(guid);
			Assert.Equal(4, repaired.Shops.Get((int)eShopIndex.Race).GetItemCount(1));
			// Still two mails, so no repair mailed again on the second login.
			Assert.Equal(2, (await Mails(guid)).Count);
		});

		[Fact]
		public Task HiveRepairsUnderItsOption() => Play("Hive", async guid =>
		{
			await Store(guid, role =>
			{
				for (int iid = 2001; iid <= 2003; iid++)
				{
					role.UnitContainer.New(iid.ToString(), new DData("id", iid - 2000));
				}
				role.Teams.New("5", new DData("l", new DData("201", 2001L, "101", 2002L, "103", 2003L)));
				role.Profile.SetData("skillSlots", new DData("1", 101));
				role.Profile.SetInt("battleChapter", 2);
				role.Profile.SetInt("battleLevel", 5);
				role.Profile.SetInt("chargeLevel", 2);
				Unlock(role, eUnlockType.GloryJourney, eUnlockType.ZoneCup, eUnlockType.GodFall);
				Bought(role, eShopIndex.GloryJourney, 1, 3);
				Bought(role, eShopIndex.GloryJourney, 7, 2);
				Bought(role, eShopIndex.ZoneCup, 1, 1);
				Bought(role, eShopIndex.GodFall, 1, 1);
				Kuroshio(role, 1124, 700);
				// 9000000000 is above the 8500000000 that the boss damage is expected to be
				// lowered to.
				role.Themes.New("1101", new DData("id", 1101, "type", 2111, "damage", 9000000000L));
			});
			Role repaired = await this.Login(guid);

			// The challenge team keeps its unit in 201; those in 101..106 go to the pool.
			TeamEns team = repaired.GetTeam(TeamType.CriticalStrikes);
			Assert.Equal(new[] { "201" }, team.Slots.Select(kv => kv.Key));
			Assert.Equal(201, team.IID2Slot.Single().Value);
			Assert.Equal(2001, team.ID2Unit[1]);
			Assert.Equal(new DData("2002", 5, "2003", 5).ToJson(), repaired.Profile.GetData("cacheUnits").ToJson());
			// The skill in key 1 of skillSlots is expected under group 0 after the repair.
			Assert.Equal(101, repaired.Profile.SkillSlotsData.QueryData("0").QueryInt("1"));

			// 15 main-stage levels reach the first resonance dust row only.
			Assert.Equal(new[] { "1013x5", "5801x5", "5802x50", "1x100000", "5803x1" }, (await Mails(guid)).Select(Attach));
			Assert.Equal(1, repaired.GetRecord(RecordExample.ResonanceDust));

			PlayShop glory = repaired.Shops.Get((int)eShopIndex.GloryJourney);
			// Item 1, bought 3 times, reads 2, and items 2 to 7 read 5, item 7 included although
			// it was bought twice.
			Assert.Equal(new[] { 2, 5, 5, 5, 5, 5, 5 }, Enumerable.Range(1, 7).Select(glory.GetItemCount));
			Assert.Equal(0, repaired.Shops.Get((int)eShopIndex.ZoneCup).GetItemCount(1));
			Assert.Equal(0, repaired.Shops.Get((int)eShopIndex.GodFall).GetItemCount(1));
			Assert.Equal(3, repaired.Profile.GetData("profit").QueryInt("RewardBoardMaxPoints"));
			Assert.Equal(700, await Score($"rank:1124:{Kuroshio(1124)}", guid));
			Assert.Equal(8500000000L, repaired.GetTheme<ThemeBoss>((int)eGameType.ThemeBoss).BossDamage);
			Assert.All(new[] { 3, 5, 14 }, key => Assert.False(repaired.SerProfile.CheckFixed(key)));

			// Raising battleChapter after the first login must not grant more: mail count and the
			// resonance dust record stay as they were.
			await Store(guid, role => role.Profile.SetInt("battleChapter", 5));
			repaired = await this.Login(guid);
			Assert.Equal(5, (await Mails(guid)).Count);
			Assert.Equal(1, repaired.GetRecord(RecordExample.ResonanceDust));
		});

		[Fact]
		public Task JPRepairsUnderItsOption() => Play("JP", async guid =>
		{
			await Store(guid, role =>
			{
				// Gold at 22, UnitExp at 10 and lode 9 at 21 are stored; only Gold is expected to
				// come down, to 19.
				role.Lodes.New(((int)eLode.Gold).ToString(), new DData("lv", 22));
				role.Lodes.New(((int)eLode.UnitExp).ToString(), new DData("lv", 10));
				role.Lodes.New("9", new DData("lv", 21));
				// The record 25 is expected to drop to 21, the highest lode level left after the
				// repair: max(19, 10, 21).
				role.SetRecord(RecordExample.LodeMaxLevel, 25);
				role.Profile.SetData("challengeDaily", new DData("n", 3));
				role.Profile.SetData("tacticalTrial", new DData("x", 1));
				Unlock(role, eUnlockType.ZoneCup);
				Bought(role, eShopIndex.ZoneCup, 1, 2);
			});
			Role repaired = await this.Login(guid);
			Assert.Equal(new[] { 19, 10, 21 }, new[] { "1", "2", "9" }.Select(id => ((LodeEns)repaired.Lodes.Query(id)).Level));
			Assert.Equal(21, repaired.GetRecord(RecordExample.LodeMaxLevel));
			Assert.Equal(0, repaired.Profile.GetData("challengeDaily").Count);
			Assert.Equal(0, repaired.Profile.GetData("tacticalTrial").Count);
			Assert.Equal(0, repaired.Shops.Get((int)eShopIndex.ZoneCup).GetItemCount(1));
			// Under JP, keys 1 to 4 are marked fixed after a single login.
			Assert.All(new[] { 1, 2, 3, 4 }, key => Assert.True(repaired.SerProfile.CheckFixed(key)));
		});
	}
}
