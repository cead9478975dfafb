using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The tactical trial: the center's handlers 17301-17309 as a game server sends them, over the
	/// run of activity 2120 (hash TacticalTrial, removed and reloaded after each test), and the
	/// role's theme of that activity as the game role opens and steps it.
	/// </summary>
	[Collection("Program")]
	public class TacticalTrialTests
	{
		private readonly ProgramFixture fixture;

		public TacticalTrialTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		private static string NewGuid() => "tt" + Random.Shared.Next(1000000, int.MaxValue);

		private static string Err(DData reply) => reply.QueryString("err");

		private ETTask<DData> Inner(ushort msgId, DData args) => InnerCommand.Send(this.fixture.InnerAddress, msgId, args);

		private async Task Center(Func<string, string, ETTask> test)
		{
			try
			{
				await this.fixture.Run(() => test(NewGuid(), NewGuid()));
			}
			finally
			{
				ProgramFixture.DeleteKeys("TacticalTrial");
				await this.fixture.Run(() => ZoneThemeComponentSystem.LoadAsync(ZoneThemeComponent.Instance));
			}
		}

		/// <summary>
		/// b, matched with a at level, fights and submits result; the sid.
		/// </summary>
		private async ETTask<long> Fight(string a, string b, int level, int result)
		{
			await Inner(17302, new DData("nick", a, "level", level));
			await Inner(17302, new DData("nick", b, "level", level, "op", a));
			long sid = (await Inner(17307, new DData("nick", b))).QueryLong("sid");
			Assert.True(ErrType.IsSuccess(await Inner(17308, new DData("nick", b, "sid", sid, "result", result, "time", 40))));
			return sid;
		}

		[Fact]
		public Task APlayerMatchesBattlesAndSettlesAndTheRunOutlivesARestart() => Center(async (a, b) =>
		{
			Assert.Equal(0, (await Inner(17301, new DData("nick", a, "nip", new DData("name", "A")))).QueryInt("score"));
			// Alone in the pool of level 2: no match, but a stays in it.
			Assert.Equal(Localize.Battle_NotMatch, Err(await Inner(17302, new DData("nick", a, "level", 2, "group", 1))));
			DData[] list = (await Inner(17303, new DData("nick", b, "level", 2))).QueryDataArray("list");
			Assert.Equal(new[] { "A" }, list.Select(e => e.QueryData("nip").QueryString("name")));

			DData match = await Inner(17302, new DData("nick", b, "level", 2, "group", 3, "op", a, "nip", new DData("name", "B")));
			Assert.Equal(a, match.QueryData("target").QueryString("nick"));
			DData battle = await Inner(17307, new DData("nick", b));
			Assert.Equal("A", battle.QueryData("target").QueryData("nip").QueryString("name"));
			DData result = await Inner(17308, new DData("nick", b, "sid", battle.QueryLong("sid"), "result", 1, "time", 42));
			Assert.True(result.QueryBoolean("win"));
			Assert.Equal(2, result.QueryInt("score"));

			await ZoneThemeComponentSystem.LoadAsync(ZoneThemeComponent.Instance);
			DData info = await Inner(17301, new DData("nick", b));
			Assert.Equal((2, 1, 1, 42, "B"), (info.QueryInt("score"), info.QueryInt("wins"), info.QueryInt("battles"), info.QueryData("last").QueryInt("time"), info.QueryData("nip").QueryString("name")));
			// A lost battle counts, but scores nothing.
			await Fight(a, b, 2, 0);
			info = await Inner(17301, new DData("nick", b));
			Assert.Equal((2, 1, 2), (info.QueryInt("score"), info.QueryInt("wins"), info.QueryInt("battles")));
		});

		[Fact]
		public Task ADailyTargetIsClaimedOnceWhenTheDaysWinsFromItsLevelReachIt() => Center(async (a, b) =>
		{
			Assert.Equal(Localize.Data_Error, Err(await Inner(17306, new DData("nick", b, "tid", 1, "diffi", 1))));
			await Fight(a, b, 1, 1);
			Assert.Equal(Localize.Data_Error, Err(await Inner(17306, new DData("nick", b, "tid", 1, "diffi", 2))));
			DData claim = await Inner(17306, new DData("nick", b, "tid", 1, "hard", 5, "diffi", 1));
			Assert.Equal((1, 5), (claim.QueryInt("tid"), claim.QueryInt("hard")));
			Assert.Equal(Localize.Reward_Claimed, Err(await Inner(17306, new DData("nick", b, "tid", 1, "diffi", 1))));
			// Target 2 needs 3 wins; there is no target 3.
			Assert.Equal(Localize.Data_Error, Err(await Inner(17306, new DData("nick", b, "tid", 2, "diffi", 1))));
			Assert.Equal(Localize.Data_Error, Err(await Inner(17306, new DData("nick", b, "tid", 3, "diffi", 1))));
			DData daily = await Inner(17305, new DData("nick", b));
			Assert.Equal((1, 1, 5), (daily.QueryInt("battles"), daily.QueryData("wins").QueryInt("1"), daily.QueryData("targets").QueryInt("1")));
		});

		[Fact]
		public Task BattlesResultsAndCancelsAnswerOnlyInTheirState() => Center(async (a, b) =>
		{
			Assert.Equal(Localize.TacticalTrial_State, Err(await Inner(17307, new DData("nick", b))));
			Assert.Equal(Localize.TacticalTrial_State, Err(await Inner(17309, new DData("nick", b))));
			Assert.Equal(Localize.TacticalTrial_State, Err(await Inner(17308, new DData("nick", b, "sid", 1))));
			await Inner(17302, new DData("nick", a, "level", 3));
			await Inner(17302, new DData("nick", b, "level", 3));
			long sid = (await Inner(17307, new DData("nick", b))).QueryLong("sid");
			Assert.Equal(Localize.TacticalTrial_State, Err(await Inner(17307, new DData("nick", b))));
			Assert.Equal(Localize.TacticalTrial_State, Err(await Inner(17302, new DData("nick", b, "level", 3))));
			Assert.Equal(Localize.TacticalTrial_State, Err(await Inner(17308, new DData("nick", b, "sid", sid + 1))));
			Assert.Equal(3, (await Inner(17309, new DData("nick", b))).QueryInt("level"));
			Assert.Equal(Localize.TacticalTrial_State, Err(await Inner(17308, new DData("nick", b, "sid", sid))));
			Assert.Equal(Localize.TacticalTrial_State, Err(await Inner(17307, new DData("nick", b))));
			Assert.Equal(Localize.Data_Error, Err(await Inner(17301, new DData())));

			// No run working: every handler answers Activity_Over.
			foreach (IZoneThemeHandler handler in ZoneThemeComponent.Instance.Handlers.Values)
			{
				handler.Dispose();
			}
			ZoneThemeComponent.Instance.Handlers.Clear();
			Assert.Equal(ErrType.Activity_Over, Err(await Inner(17301, new DData("nick", b))));
		});

		/// <summary>
		/// Runs test with a new role stored with units 1001 (class 7), 1002 (102), 1003 (103) and
		/// main team slots {101: 1001, 104: 1003} (104 a reinforcement slot), the game clock moved
		/// to hour 1 of the run's first day, or kept when sooner (before its unlock day).
		/// </summary>
		private async Task Play(Func<string, Role, ETTask> test)
		{
			string guid = NewGuid();
			long offset = DateMgr.Game.Offset;
			try
			{
				await this.fixture.Run(async () =>
				{
					try
					{
						Role stored = await Role.LoadAsync(guid);
						for (int iid = 1001; iid <= 1003; iid++)
						{
							stored.UnitContainer.New(iid.ToString(), new DData("id", iid == 1001 ? 7 : iid - 900));
						}
						stored.Teams.New("1", new DData("l", new DData("101", 1001L, "104", 1003L)));
						await stored.SaveAsync();
						DateMgr.Game.Offset += Math.Min(RunStart + 3600, DateMgr.Game.Now) - DateMgr.Game.Now;
						await this.fixture.Login(guid);
						await test(guid, PlayerComponent.Instance.Get(RadixHelper.UID(guid)).Role);
					}
					finally
					{
						DateMgr.Game.Offset = offset;
						Session session = PlayerComponent.Instance.Get(RadixHelper.UID(guid))?.Session;
						session?.Network.Remove(session.InstanceId);
					}
				});
			}
			finally
			{
				ProgramFixture.DeleteKeys($"{guid}:*");
			}
		}

		private static long RunStart => ThemeComponent.Instance.GetHandler<Theme_TacticalTrial>(2120).StartTime;

		private static string[] Slots(Role role, TeamType type) => role.GetTeam(type).Slots.Keys.Order().ToArray();

		[Fact]
		public Task ARoleMeetingTheRunBeforeItsUnlockDayGetsTheMainTeamAsDefense() => Play(async (guid, role) =>
		{
			var trial = (TacticalTrial)role.GetTheme(2120);
			Assert.Equal(0, trial.UnlockTime);
			Assert.True(trial.GetBoolean("attackInitialized", false));
			Assert.Empty(Slots(role, TeamType.TacticalTrialAttack));
			// The reinforcement slot stays empty.
			Assert.Equal(new[] { "101" }, Slots(role, TeamType.TacticalTrialDefense));
			Assert.Equal(101, role.GetTeam(TeamType.TacticalTrialDefense).IID2Slot[1001]);
			Assert.False(trial.IsDefenseInitialized);
		});

		[Fact]
		public Task StepsAfterTheUnlockRefreshTheHeroTheLevelsAndTheTeams() => Play(async (guid, role) =>
		{
			var trial = (TacticalTrial)role.GetTheme(2120);
			TeamEns main = role.GetTeam(TeamType.Main);
			main.Slots = new DData("101", 1001L, "102", 1002L);
			main.RefreshSlots(false, false);
			trial.SetInt("battleHero", 999);
			trial.LinkedUnitId = "1002";
			trial.UseOwnHero = true;

			// The unlock day: a hero not of the activity falls back to its first with the link
			// dropped, level 1 unlocks and the defense is the main team of now, once.
			DateMgr.Game.Offset += RunStart + 86400 + 3600 - DateMgr.Game.Now;
			ThemeComponent.Instance.Refresh(role);
			Assert.Equal((7, null, false, true), (trial.GetInt("battleHero"), trial.LinkedUnitId, trial.UseOwnHero, trial.GetBoolean("linkInvalid", false)));
			Assert.Equal(new[] { "1" }, trial.GetData("unlock").Keys);
			Assert.Equal(new[] { "101", "102" }, Slots(role, TeamType.TacticalTrialDefense));
			Assert.True(trial.IsDefenseInitialized);

			// The tutorial done, the next day's step unlocks level 2 too, makes a dropped attack
			// team again and checks the own hero (class 101, not owned) and the linked unit.
			role.Profile.SetData("tacticalTrial", new DData("tutorial", 1));
			role.Teams.Drop((int)TeamType.TacticalTrialAttack);
			main.Slots = new DData("103", 1003L);
			trial.SetInt("battleHero", 101);
			trial.UseOwnHero = true;
			trial.LinkedUnitId = "1003";
			DateMgr.Game.Offset += 86400;
			ThemeComponent.Instance.Refresh(role);
			Assert.Equal(new[] { "1", "2" }, trial.GetData("unlock").Keys.Order());
			Assert.NotNull(role.GetTeam(TeamType.TacticalTrialAttack));
			Assert.Equal((false, "1003"), (trial.UseOwnHero, trial.LinkedUnitId));
			Assert.Equal(new[] { "101", "102" }, Slots(role, TeamType.TacticalTrialDefense));
			trial.LinkedUnitId = "99";
			trial.StepDay -= 86400;
			ThemeComponent.Instance.Refresh(role);
			Assert.Null(trial.LinkedUnitId);
		});
	}
}
