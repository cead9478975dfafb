/*
 * Exercises BattleMgr and battle internals on the running program. It covers creating, finishing,
 * continuing and removing battles, the timeout watchdog, control, resist, immunity and stat buffs,
 * team attribute binding, tweens and a role's max power. Battle-level tests reuse
 * BattleNodeTests.Battle, which creates an explore battle, passes own and enemy unit accessors and
 * removes the battle afterwards. The other tests call fixture.Run and remove what they create.
 * Frame counts assume a 0.2 s step: a 0.4 s tween reports 0, 0.5 and 1 over three frames.
 */
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// BattleMgr on the started program, the buffs of battle units, team attributes and power.
	/// </summary>
	[Collection("Program")]
	public class BattleTests
	{
		private readonly ProgramFixture fixture;
		/// <summary>
		/// Built on the same fixture and used only for its Battle helper, which sets up and tears
		/// down a battle.
		/// </summary>
		private readonly BattleNodeTests nodes;

		public BattleTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
			this.nodes = new BattleNodeTests(fixture);
		}

		/// <summary>
		/// The args CreateBattle reads: the own side under team and the opposing side under eteam.
		/// </summary>
		private static DData Args(DData team, DData eteam) => new DData("team", team, "eteam", eteam);

		[Fact]
		public Task BattleMgrCreatesContinuesFinishesAndRemovesBattles() => this.fixture.Run(async () =>
		{
			var mgr = BattleMgr.Instance;
			int count = mgr.GetBattleCount();
			// BattleType.None is expected to yield null instead of a battle.
			Assert.Null(mgr.CreateBattle(1, BattleType.None, true, Args(BattleNodeTests.Team(3), BattleNodeTests.Team(1))));
			var battle = mgr.CreateBattle(1, BattleType.Explore, true, Args(BattleNodeTests.Team(3), BattleNodeTests.Team(1)));
			// Id 1 belongs to BattleMgr.TempBattle, so a created battle is expected never to get
			// it.
			Assert.NotEqual(1, battle.BattleId);
			Assert.Equal(1, BattleMgr.TempBattle.BattleId);
			Assert.Same(battle, mgr.GetBattle(battle.BattleId));
			Assert.Equal(count + 1, mgr.GetBattleCount());
			// After SetHookBattle the battle can be fetched by its type as well as by its id.
			mgr.SetHookBattle(BattleType.Explore, battle.BattleId);
			Assert.Same(battle, mgr.GetBattle(BattleType.Explore));

			// The fighter's 100 a second end the dummy's 1000 life in its tenth attack, at 9.2 s.
			battle.RunToEnd();
			Assert.True(battle.IsWin);
			Assert.Equal(9.2f, battle.FrameTimer.FixedTime, 3);
			bool ended = false;
			// The callback must run before FinishBattle returns, since ended is checked right
			// after. The win must also be written to BattleInfo.Result as isWin.
			mgr.FinishBattle(battle.BattleId, () => ended = true);
			Assert.True(ended);
			Assert.True(battle.BattleInfo.Result.QueryBoolean("isWin"));

			// A continued wave reuses the root's id and becomes its CurrentWave, while lookup by
			// id still returns the root.
			var wave = mgr.CreateContinueBattle(battle, 2);
			Assert.Equal(battle.BattleId, wave.BattleId);
			Assert.Same(battle, wave.RootBattle);
			Assert.Same(wave, battle.CurrentWave);
			Assert.Same(battle, mgr.GetBattle(battle.BattleId));

			long id = battle.BattleId;
			// Removing the id and disposing the wave leaves the root disposed and the battle count
			// back where it started.
			mgr.RemoveBattle(id);
			wave.Dispose();
			Assert.True(battle.IsDisposed);
			Assert.Null(mgr.GetBattle(id));
			Assert.Equal(count, mgr.GetBattleCount());
			var next = mgr.CreateBattle(1, BattleType.Explore, true, Args(BattleNodeTests.Team(3), BattleNodeTests.Team(1)));
			// The freed id is handed out again to the next battle.
			Assert.Equal(id, next.BattleId);
			mgr.RemoveBattle(id);

			var temp = BattleMgr.TempBattle;
			// ResetTempBattle disposes the old temp battle and installs a new instance.
			BattleMgr.ResetTempBattle();
			Assert.True(temp.IsDisposed);
			Assert.NotSame(temp, BattleMgr.TempBattle);
			await ETTask.CompletedTask;
		});

		[Fact]
		public async Task WatchdogFlagsABattleRunningOverFiveMinutes()
		{
			var battle = await this.fixture.Run(async () =>
			{
				var b = BattleMgr.Instance.CreateBattle(1, BattleType.Explore, true, Args(BattleNodeTests.Team(3), BattleNodeTests.Team(1)));
				// Moving CreateTime back 301 s puts the battle past five minutes without waiting.
				b.CreateTime -= 301;
				await ETTask.CompletedTask;
				return b;
			});
			// Polls up to 70 times at 100 ms, about 7 s, outside fixture.Run while the program is
			// expected to set IsTimeOut.
			for (int i = 0; i < 70 && !battle.BattleInfo.IsTimeOut; i++)
			{
				await Task.Delay(100);
			}
			await this.fixture.Run(async () =>
			{
				Assert.True(battle.BattleInfo.IsTimeOut);
				BattleMgr.Instance.RemoveBattle(battle.BattleId);
				await ETTask.CompletedTask;
			});
		}

		[Fact]
		public Task ControlBuffStopsAttacksUntilItExpires() => this.nodes.Battle(BattleNodeTests.Team(3), BattleNodeTests.Team(1), (battle, own, enemy) =>
		{
			var fighter = own(0);
			// Buff 1002 from the enemy stops the fighter's attacks. The dummy keeps 1000 hp for
			// four frames and loses 100 on the fifth, once Dazy has gone.
			fighter.BuffComponent.AddBuff(1002, enemy(0));
			Assert.True(fighter.BuffComponent.InControl);
			Assert.True(fighter.BuffComponent.UnableAtk);
			BattleNodeTests.Frames(battle, 4);
			Assert.Equal(1000, enemy(0).Hp);
			BattleNodeTests.Frames(battle, 1);
			Assert.False(fighter.BuffComponent.ExistBuff(BuffType.Dazy));
			Assert.False(fighter.BuffComponent.InControl);
			Assert.Equal(900, enemy(0).Hp);
		});

		[Fact]
		public Task ResistChargesBlockAControlThenRunOut() => this.nodes.Battle(BattleNodeTests.Team(1), BattleNodeTests.Team(1), (battle, own, enemy) =>
		{
			var buffs = own(0).BuffComponent;
			var resisted = new List<(long, int)>();
			// Records each RefreshResistControl notice as the unit id and the charges left.
			battle.MsgManager.Subscribe("RefreshResistControl", new Action<long, int>((unit, left) => resisted.Add((unit, left))));
			buffs.AddBuff(1003, own(0));
			// Buff 1003 gives one resist charge, read back as buff value 328.
			Assert.Equal(1, own(0).UnitData.GetBuffValue(328).int_value);
			// The first control is blocked and uses up the only charge. That removes ResistControl
			// and sends one notice with 0 left, so the second control lands.
			buffs.AddBuff(1002, enemy(0));
			Assert.False(buffs.ExistBuff(BuffType.Dazy));
			Assert.False(buffs.ExistBuff(BuffType.ResistControl));
			Assert.Equal(new[] { (own(0).Id, 0) }, resisted);
			buffs.AddBuff(1002, enemy(0));
			Assert.True(buffs.ExistBuff(BuffType.Dazy));
		});

		[Fact]
		public Task ImmuneBuffVetoesItsTypeOnly() => this.nodes.Battle(BattleNodeTests.Team(1), BattleNodeTests.Team(1), (battle, own, enemy) =>
		{
			var buffs = own(0).BuffComponent;
			// Buff 1004 vetoes the type of 1002, which is dropped without leaving a CheckBuff key,
			// while 1001 of another type still applies.
			buffs.AddBuff(1004, own(0));
			buffs.AddBuff(1002, enemy(0));
			Assert.False(buffs.ExistBuff(BuffType.Dazy));
			Assert.False(own(0).BattleData.ExistKey("CheckBuff"));
			buffs.AddBuff(1001, enemy(0));
			Assert.True(buffs.ExistBuffByRefId(1001));
		});

		[Fact]
		public Task StatBuffsStackOnTheirTriggerAndComeOffOnRemoval() => this.nodes.Battle(BattleNodeTests.Team(3), BattleNodeTests.Team(1), (battle, own, enemy) =>
		{
			var buffs = enemy(0).BuffComponent;
			var events = new List<bool>();
			// Keeps only the isAdd flag of each RefreshBattleBuff notice, in order.
			battle.MsgManager.Subscribe("RefreshBattleBuff", new Action<long, long, bool>((buff, unit, isAdd) => events.Add(isAdd)));
			buffs.AddBuff(1001, own(0));
			// Two adds of 1001 stack as two Atk buffs totalling 0.4. Removing by ref id takes both
			// off with one false notice each.
			buffs.AddBuff(1001, own(0));
			Assert.Equal(2, buffs.GetBuffList(BuffType.Atk).Count);
			Assert.Equal(0.4, enemy(0).UnitData.GetBuffValue((int)BuffType.Atk).db_value, 6);
			Assert.Equal(0.4, buffs.UseBuff(BuffType.Atk).db_value, 6);
			buffs.RemoveBuffByRefId(1001);
			Assert.Equal(0, enemy(0).UnitData.GetBuffValue((int)BuffType.Atk).db_value, 6);
			Assert.Equal(new[] { true, true, false, false }, events);

			// Applied once when added, then a stack a hit up to 3.
			buffs.AddBuff(1006, own(0));
			// Adding 1006 gives 0.1 at once. Over 11 frames three hits take the dummy from 1000 to
			// 700 hp, and the value stops at 0.3.
			Assert.Equal(0.1, enemy(0).UnitData.GetBuffValue((int)BuffType.Atk).db_value, 6);
			BattleNodeTests.Frames(battle, 11);
			Assert.Equal(700, enemy(0).Hp);
			Assert.Equal(0.3, enemy(0).UnitData.GetBuffValue((int)BuffType.Atk).db_value, 6);
		});

		[Fact]
		public Task TeamAttributesBindByPlanOrKeyByKeyAndFollowTheTeamValue() => this.fixture.Run(async () =>
		{
			var team = BattleNodeTests.Team(3, 8);
			// An ActorId makes IsPlayer report the team as a player's.
			team.SetLong("ActorId", 5);
			// Team attributes shared by the units: a flat Atk of 50 and a 0.1 percent bonus.
			team.SetData("Attrs", new DData("Atk", 50, "G_AtkPercent", 0.1));
			var battle = BattleMgr.Instance.CreateBattle(1, BattleType.Explore, true, Args(team, BattleNodeTests.Team(1)));
			var teamData = battle.Teams[0];
			Assert.True(teamData.IsPlayer);
			// CreateBattle writes back into the team record: fpower 300, and an IID from 100000 up
			// on the first slot.
			Assert.Equal(300, team.QueryLong("fpower"));
			Assert.True(team.QueryData("team").QueryDataList("SlotInfos")[0].QueryLong("IID") >= 100000);

			// (Atn 100 + 50) × 1.1 and (Int 0 + 50) × 1.1; the brute has no Int, so the plan made
			// on the fighter does not fit it and its values bind key by key.
			var fighter = battle.BattleUnit.Units[0];
			var brute = battle.BattleUnit.Units[1];
			Assert.Equal(220, fighter.UnitData.Attack.db_value, 4);
			Assert.Equal(165, brute.UnitData.Attack.db_value, 4);
			// With Atk 100 the fighter is (100 + 100) × 1.1 + (0 + 100) × 1.1 = 330, so the group
			// value is read live, not copied at creation.
			teamData.Groups.Groups[0].Attrs["Atk"].Value = 100;
			Assert.Equal(330, fighter.UnitData.Attack.db_value, 4);
			BattleMgr.Instance.RemoveBattle(battle.BattleId);
			await ETTask.CompletedTask;
		});

		[Fact]
		public Task TweensFollowBattleTimeAndGoWhenDone() => this.nodes.Battle(BattleNodeTests.Team(1), BattleNodeTests.Team(1), (battle, own, enemy) =>
		{
			var progress = new List<float>();
			var tween = battle.GetComponent<BattleTweenComponent>().Create();
			tween.Duration = 0.4f;
			tween.OnUpdate = progress.Add;
			BattleNodeTests.Frames(battle, 3);
			// A 0.4 s tween reports 0, 0.5 and 1. It stays out of the pool on the frame it reaches
			// 1 and is pooled one frame later.
			Assert.Equal(new[] { 0f, 0.5f, 1f }, progress);
			Assert.False(tween.IsInPool);
			BattleNodeTests.Frames(battle, 1);
			Assert.True(tween.IsInPool);
		});

		[Fact]
		public Task RoleMaxPowerFollowsTheTeamTotal() => this.fixture.Run(async () =>
		{
			// A random role name keeps each run from loading an earlier run's role.
			var role = await Role.LoadAsync("b13" + Random.Shared.Next());
			role.Team.GetUnitPower(11).SetPower(300);
			role.Team.GetUnitPower(12).SetPower(200);
			// MaxPower is expected to be the sum of unit powers, 300 + 200, and drops to 200 once
			// unit 11 is set to 0.
			Assert.Equal(500, role.MaxPower);
			role.Team.GetUnitPower(11).SetPower(0);
			Assert.Equal(200, role.MaxPower);
		});
	}
}
