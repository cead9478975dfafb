using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Battles of two teams that BattleMgr creates; each unit's skill releases one effect node.
	/// </summary>
	[Collection("Program")]
	public class BattleNodeTests
	{
		private readonly ProgramFixture fixture;

		public BattleNodeTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// A team record of these units, slot by slot (slots 0-2 on the front line, rows 0-2).
		/// </summary>
		internal static DData Team(params int[] unitIds)
		{
			return new DData("Name", "t", "team", new DData("Shape", 3, "SlotInfos", unitIds.Select((id, i) => (object)new DData("Slot", i, "UnitId", id)).ToList()));
		}

		/// <summary>
		/// Runs a battle of team against eteam for its first frames, on the game thread.
		/// </summary>
		internal Task Battle(DData team, DData eteam, Action<BaseBattleField, Func<int, SubUnit>, Func<int, SubUnit>> test)
		{
			return this.fixture.Run(async () =>
			{
				var battle = BattleMgr.Instance.CreateBattle(7, BattleType.Explore, true, new DData("team", team, "eteam", eteam));
				try
				{
					test(battle, i => battle.BattleUnit.Units.Where(u => !u.TeamData.IsEnemy).ElementAt(i), i => battle.BattleUnit.Units.Where(u => u.TeamData.IsEnemy).ElementAt(i));
				}
				finally
				{
					BattleMgr.Instance.RemoveBattle(battle.BattleId);
				}
				await ETTask.CompletedTask;
			});
		}

		internal static void Frames(BaseBattleField battle, int n)
		{
			for (int i = 0; i < n; i++)
			{
				battle.Update();
			}
		}

		[Fact]
		public Task ChargeRunsTheCasterThroughItsTarget() => Battle(Team(101), Team(1), (battle, own, enemy) =>
		{
			// From x -3 to the target's x 3 at 10 a second, 2 a frame, hitting the target on the way.
			Frames(battle, 2);
			Assert.Equal(UnitState.Run, own(0).UnitState);
			Assert.Equal(-1, own(0).Position.x.int_value);
			Frames(battle, 3);
			Assert.Equal(3, own(0).Position.x.db_value, 6);
			Assert.Equal(UnitState.Idle, own(0).UnitState);
			Assert.Equal(900, enemy(0).Hp);
		});

		[Fact]
		public Task AChargeStoppedInItsDelayGivesBackTheCastersState() => Battle(Team(117), Team(1), (battle, own, enemy) =>
		{
			Frames(battle, 1);
			Assert.Equal(UnitState.Run, own(0).UnitState);
			enemy(0).ForceDead(own(0).Id, 0);
			Frames(battle, 1);
			Assert.True(battle.IsOver);
			Assert.Equal(UnitState.Idle, own(0).UnitState);
		});

		[Fact]
		public Task CostShieldTakesHalfTheShieldAndCountsItForTheCaster() => Battle(Team(102), Team(6), (battle, own, enemy) =>
		{
			Frames(battle, 1);
			Assert.Equal(50, enemy(0).UnitData.Shield.TotalRemainShield);
			Assert.Equal(50, battle.BattleInfo.Damages[(own(0).Id, DmgType.NoDefence)]);
		});

		[Fact]
		public Task DreadMakesTheTargetFleeForItsTime() => Battle(Team(103), Team(2), (battle, own, enemy) =>
		{
			Fix64 x = enemy(0).Position.x;
			Frames(battle, 1);
			Assert.True(enemy(0).MoveComponent.IsEscaping);
			Frames(battle, 6);
			Assert.False(enemy(0).MoveComponent.IsEscaping);
			Assert.Equal(x.db_value + 1, enemy(0).Position.x.db_value, 6);
		});

		[Fact]
		public Task GroupReliveRevivesTheDeadInPhasesButNotThoseThatCantRevive() => Battle(Team(104, 7, 4, 1), Team(1), (battle, own, enemy) =>
		{
			// The fragile unit keeps its CantRelive buff (KeepDead) in death; an explore battle
			// revives heroes only, not the dummy.
			var dummy = own(1);
			for (int i = 1; i < 4; i++)
			{
				own(i).ForceDead(enemy(0).Id, 0);
			}
			Frames(battle, 1);
			Assert.True(dummy.InRelive);
			Assert.True(dummy.IsDie);
			Assert.False(own(2).InRelive);
			Frames(battle, 2);
			Assert.False(dummy.IsDie);
			Assert.False(dummy.InRelive);
			Assert.Equal(500, dummy.Hp);
			Assert.Equal(500, battle.BattleInfo.Damages[(own(0).Id, DmgType.Live)]);
			var buffs = dummy.BuffComponent;
			Frames(battle, 1);
			Assert.NotSame(buffs, dummy.BuffComponent);
			Assert.True(own(2).IsDie);
			Assert.True(own(3).IsDie);
		});

		[Fact]
		public Task HitBackAndHitFlyPushTheTargetAlongTheCastersFacing() => Battle(Team(105, 106), Team(1, 1), (battle, own, enemy) =>
		{
			Fix64 x0 = enemy(0).Position.x, x1 = enemy(1).Position.x;
			Frames(battle, 1);
			Assert.Equal(x0 + 2, enemy(0).Position.x);
			Assert.Equal(x1 + Fix64.New(0.5f), enemy(1).Position.x);
			Assert.True(enemy(1).MoveComponent.IsFlying);
		});

		[Fact]
		public Task HoldCompletesWhenUndisturbedAndIsInterruptedByHeavyDamage() => Battle(Team(107), Team(1), (battle, own, enemy) =>
		{
			var stages = new List<int>();
			battle.MsgManager.Subscribe("HoldTutorial", new Action<int>(stages.Add));
			Frames(battle, 7);
			Assert.Equal(new[] { 1, 3 }, stages);
			Assert.False(own(0).SkillComponent.MainSkill.IsCooldownReady);
		});

		[Fact]
		public Task HoldIsInterruptedByDamageAndGivesBackHalfTheCooldown() => Battle(Team(107), Team(3), (battle, own, enemy) =>
		{
			var stages = new List<int>();
			battle.MsgManager.Subscribe("HoldTutorial", new Action<int>(stages.Add));
			Frames(battle, 3);
			Assert.Equal(new[] { 2 }, stages);
			// Cooldown 10 s from 0.2 s, less 5 s for the interrupt: cast again at 5.2 s.
			var skill = own(0).SkillComponent.MainSkill;
			Frames(battle, 22);
			Assert.Equal(1, skill.SkillCount);
			Frames(battle, 1);
			Assert.Equal(2, skill.SkillCount);
		});

		[Fact]
		public Task InterruptAttackCostsTheTargetItsNextAttack() => Battle(Team(109), Team(3), (battle, own, enemy) =>
		{
			Frames(battle, 1);
			Assert.Equal(1000, own(0).Hp);
			Frames(battle, 5);
			Assert.Equal(900, own(0).Hp);
		});

		[Fact]
		public Task KillTargetKillsTheTargetOrRevertedTheCaster() => Battle(Team(110, 111), Team(1, 3), (battle, own, enemy) =>
		{
			// The reaper kills the nearest enemy, the dummy; the martyr's nearest is then the
			// fighter, credited with the martyr's death.
			Frames(battle, 1);
			Assert.True(enemy(0).IsDie);
			Assert.True(own(1).IsDie);
			Assert.False(enemy(1).IsDie);
			Assert.Equal(1000, battle.BattleInfo.Damages[(own(0).Id, DmgType.NoDefence)]);
			Assert.Equal(1000, battle.BattleInfo.Damages[(enemy(1).Id, DmgType.NoDefence)]);
		});

		[Fact]
		public Task MoveMagicSweepsItsAreaAndKeepsItsEndPoint() => Battle(Team(112), Team(1), (battle, own, enemy) =>
		{
			Frames(battle, 3);
			Assert.Equal(900, enemy(0).Hp);
			Assert.Equal(Fix3.New(3, 0), own(0).SkillComponent.MainSkill.Tree.DData.QueryFix3("Position"));
		});

		[Fact]
		public Task MutinyTurnsTheTargetForItsTimeThenUndoesIt() => Battle(Team(113), Team(1, 1), (battle, own, enemy) =>
		{
			Frames(battle, 1);
			var target = enemy(0);
			Assert.False(target.IsEnemy);
			Assert.True(target.BuffComponent.ExistBuffByRefId(1001));
			Assert.Equal(1, own(0).UnitData.MutinyNum);
			Assert.Equal("Cheer", own(0).BattleData.QueryString("Motion_Idle"));
			Frames(battle, 5);
			Assert.True(target.IsEnemy);
			Assert.False(target.BuffComponent.ExistBuffByRefId(1001));
			Assert.Equal(0, own(0).UnitData.MutinyNum);
			Assert.Null(own(0).BattleData.QueryString("Motion_Idle"));
		});

		[Fact]
		public Task MutinyWithoutBuffsTurnsTheTargetAndUndoesIt() => Battle(Team(116), Team(1, 1), (battle, own, enemy) =>
		{
			Frames(battle, 1);
			var target = enemy(0);
			Assert.False(target.IsEnemy);
			Frames(battle, 5);
			Assert.True(target.IsEnemy);
		});

		[Fact]
		public Task ReleaseSkillRollsItsChanceAndRetriesAfterTheCooldown() => Battle(Team(114), Team(1), (battle, own, enemy) =>
		{
			// The first node casts skill 115 (a 99.9 chance); the second finds it cooling down and
			// casts it when its 2 s are over.
			var skill = own(0).SkillComponent.GetSkillData(115);
			Frames(battle, 10);
			Assert.Equal(1, skill.SkillCount);
			Frames(battle, 1);
			Assert.Equal(2, skill.SkillCount);
		});
	}
}
