// Stands in for the battle engine's buffs: the buff instance (its numbers, flags, stacks,
// trigger roll and timer) and the helper that applies special effects.
// Only what the buff component calls, each doing the plain thing its name says.
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// Below 100 a type is top-level (one applies at a time), below 50 a control; from 100 a
	/// type's value goes to the unit's stat of that number.
	/// </summary>
	public enum BuffType
	{
		Dazy = 1,
		DazyAll = 2,
		Frozen = 3,
		Imprison = 4,
		Dread = 5,
		CantAction = 6,
		OffField = 7,
		CantAtk = 8,
		Slience = 9,
		StopSkill = 10,
		Blindness = 11,
		Slow = 50,
		SpeedUp = 51,
		Invincible = 52,
		KeepAlive = 53,
		CantRelive = 54,
		TrialNoRelive = 55,
		CantCooldown = 56,
		MoveResistControl = 57,
		Atk = 100,
		OnceBuff = 101,
		EnemyBuff = 102,
		/// <summary>
		/// Turns away an incoming buff of the type its Value names.
		/// </summary>
		ImmuneBuff = 103,
		/// <summary>
		/// A knock-back, as resisted controls name it.
		/// </summary>
		HitBack = 104,
		Shield = 105,
		ReSlow = 201,
		ResistControl = 328,
	}

	public enum AttrBuffType
	{
		AllBuff,
		TypeBuff,
		JobBuff,
		EnemyCastleBuff,
		EnemyHeroBuff,
		EnemyMonsterBuff,
	}

	public enum MethodTriggerType
	{
		None,
		BeforeAddBuff,
		Dead,
		ChangeHp,
		SummonerChgHp,
		Attack,
		AtkPhysics,
		AtkMagic,
		AtkClose,
		AtkRemote,
		AnyHited,
		AnyHitedPhysics,
		AnyHitedMagic,
		Hited,
		HitedPhysics,
		HitedMagic,
		SkillHit,
		Shoot,
	}

	public class RefCounter
	{
		public int RefCount { get; set; }

		public void Release(int n) => RefCount -= n;
	}

	/// <summary>
	/// One buff on a unit (or a template of a unit's or team's buffs).
	/// </summary>
	public class BuffData
	{
		private int m_TimerVersion;

		public long Id { get; private set; }
		public UnitBuffConfig Config { get; private set; }
		public UnitBuffComponent Parent { get; set; }
		public BaseBattleField BattleField { get; private set; }
		public SubUnit Unit { get; private set; }
		public SubUnit FromUnit { get; private set; }
		public MethodTriggerType TriggerType { get; private set; }
		public DData Other { get; private set; } = new DData();
		public DData FromSkillRelease { get; set; }
		public BuffData SonBuffData { get; private set; }
		public bool IsCustomSon { get; private set; }
		public BuffData BindBuffData { get; private set; }
		public bool FromMainSkill { get; private set; }
		public bool IsDisposed { get; private set; }
		public bool IsActive { get; private set; }
		public long AddSequence { get; set; }
		public int LastIntValue { get; set; }
		public int UseCount { get; private set; }
		public RefCounter RefCounter { get; } = new RefCounter();

		public Fix64 Value { get; set; }
		public Fix64 LastTime { get; set; }
		public Fix64 DelayTime { get; set; }
		public Fix64 Area { get; set; }
		public Fix64 DamagePercent { get; set; }
		public Fix64 Prob { get; set; }
		public int MaxCount { get; set; }
		public int OnceCount { get; set; }

		public bool IsControl => Other.QueryBoolean("IsControl") || IsAllControl || IsLimitControl;
		public bool IsAllControl => Other.QueryBoolean("IsAllControl");
		public bool IsLimitControl => Other.QueryBoolean("IsLimitControl");
		public bool HartControl => Other.QueryBoolean("HartControl");
		public bool UnlimitedControl => Other.QueryBoolean("UnlimitedControl");
		public bool Abnormal => Other.QueryBoolean("Abnormal");
		public bool IsOnce => Other.QueryBoolean("IsOnce");
		public bool KeepDead => Other.QueryBoolean("KeepDead");
		public bool IsReuse => Other.QueryBoolean("IsReuse");
		public bool IsCustomMagic => Other.QueryBoolean("IsCustomMagic");
		public bool IsReduce => Other.QueryBoolean("IsReduce");
		public bool IsReverse => Other.QueryBoolean("IsReverse");
		public bool ShieldBuff => Other.QueryBoolean("ShieldBuff");
		public bool MultiValue => Other.QueryBoolean("MultiValue");
		public bool MultiUpValue => Other.QueryBoolean("MultiUpValue");
		public bool IsCount => Other.QueryBoolean("IsCount");
		public bool IsUseCount => Other.QueryBoolean("IsUseCount");
		public bool IsValue => Other.QueryBoolean("IsValue");
		public bool IsHandleType => Other.QueryBoolean("IsHandleType");
		public bool PrintLog => !Other.QueryBoolean("NoLog");

		public static BuffData Create(UnitBuffConfig cfg, UnitBuffComponent parent = null)
		{
			var buff = new BuffData { Config = cfg, Parent = parent, TriggerType = cfg.TriggerType, Other = new DData(cfg.Other) };
			buff.Value = cfg.QueryDouble("Value");
			buff.LastTime = cfg.QueryDouble("LastTime");
			buff.DelayTime = cfg.QueryDouble("DelayTime");
			buff.Area = cfg.QueryDouble("Area");
			buff.DamagePercent = cfg.QueryDouble("DamagePercent");
			buff.Prob = cfg.QueryDouble("Prob");
			buff.MaxCount = Math.Max(1, cfg.QueryInt("MaxCount"));
			buff.OnceCount = cfg.QueryInt("OnceCount");
			int son = cfg.QueryInt("SonBuff");
			if (son > 0)
			{
				buff.SonBuffData = Create(UnitBuffConfigCategory.Instance.Get(son));
			}
			return buff;
		}

		/// <summary>
		/// Puts the buff on unit, given by from; id 0 takes a fresh id.
		/// </summary>
		public void SetUnit(SubUnit unit, SubUnit from, long id = 0)
		{
			Unit = unit;
			FromUnit = from;
			BattleField = unit.BattleField;
			Id = id > 0 ? id : BattleField.IDGenerater.Get();
		}

		public void SetBattle(BaseBattleField battle) => BattleField = battle;

		/// <summary>
		/// A template's first use in a battle gives it an id of that battle.
		/// </summary>
		public void OnInit()
		{
			if (Id == 0)
			{
				Id = BattleField.IDGenerater.Get();
			}
		}

		public void Copy(BuffData from)
		{
			TriggerType = from.TriggerType;
			Other = new DData(from.Other);
			FromSkillRelease = from.FromSkillRelease;
			Value = from.Value;
			LastTime = from.LastTime;
			DelayTime = from.DelayTime;
			Area = from.Area;
			DamagePercent = from.DamagePercent;
			Prob = from.Prob;
			MaxCount = from.MaxCount;
			OnceCount = from.OnceCount;
			FromMainSkill = from.FromMainSkill;
		}

		public BuffData CopyFull()
		{
			var copy = new BuffData { Config = Config };
			copy.Copy(this);
			copy.SonBuffData = SonBuffData;
			return copy;
		}

		public void AddSonBuff(BuffData son, bool isCustom, bool isBind)
		{
			SonBuffData = son;
			IsCustomSon = isCustom;
		}

		public void CopySonBuff(BuffData son) => SonBuffData = son.CopyFull();

		public void CopyBindBuff(BuffData bind) => BindBuffData = bind?.CopyFull();

		public void MarkFromMainSkill() => FromMainSkill = true;

		/// <summary>
		/// Prob above 0 and below 100 is the chance in 100 of taking effect; otherwise always.
		/// </summary>
		public bool CheckProp()
		{
			return Prob <= 0 || Prob >= 100 || BattleField.BattleInfo.FightRandom.Next(0, 100) < Prob;
		}

		/// <summary>
		/// On its trigger the buff takes effect, by its chance, and is active from then on.
		/// </summary>
		public bool ReleaseBuff(MethodTriggerType trigger, SubUnit target, int damage)
		{
			if (!CheckProp())
			{
				return false;
			}
			ActiveBuff(true);
			return true;
		}

		/// <summary>
		/// Activating starts the LastTime timer and tells the unit's listeners of a control.
		/// </summary>
		public void ActiveBuff(bool active)
		{
			if (IsActive == active)
			{
				return;
			}
			IsActive = active;
			if (active)
			{
				RefreshTask();
				if (IsControl)
				{
					Unit?.Fire("UnitLimitControled", Unit.Id);
				}
			}
		}

		/// <summary>
		/// (Re)starts the timer that ends the buff after LastTime.
		/// </summary>
		public void RefreshTask()
		{
			int version = ++m_TimerVersion;
			if (LastTime > 0 && BattleField != null)
			{
				BattleField.FrameTimer.Delay(LastTime.MicroSec(), () =>
				{
					if (version == m_TimerVersion)
					{
						Dispose();
					}
				});
			}
		}

		public void ReleaseBindBuff(MethodTriggerType trigger, SubUnit target)
		{
			if (BindBuffData != null)
			{
				target?.BuffComponent?.AddRefBuff(BindBuffData, Unit, true, true);
			}
		}

		/// <summary>
		/// Adds a stack unless MaxCount is reached.
		/// </summary>
		public bool AddCounter(int n, bool flag)
		{
			if (RefCounter.RefCount >= MaxCount)
			{
				return false;
			}
			RefCounter.RefCount += Math.Max(1, n);
			return true;
		}

		/// <summary>
		/// The stacks an add applies, or (negative) a removal takes back.
		/// </summary>
		public int GetOnceCount(bool isAdd) => isAdd ? RefCounter.RefCount : -RefCounter.RefCount;

		public void AddUseCount() => UseCount++;

		/// <summary>
		/// Ends the buff: its unit's component takes it off and undoes it.
		/// </summary>
		public void Dispose()
		{
			if (IsDisposed)
			{
				return;
			}
			m_TimerVersion++;
			Parent?.RemoveBuffEx(this);
			IsDisposed = true;
			IsActive = false;
			Config = null;
		}
	}

	public struct HeroControlResistOnceDecision
	{
		public bool ConsumeMarker;
		public bool DecrementMarker;
		public int RemainingCount;
	}

	/// <summary>
	/// How a control-resist marker is spent: a count of 9999 or more never runs out; otherwise
	/// each block takes one and the last one ends the marker.
	/// </summary>
	public static class HeroControlResistOnceContract
	{
		public static int NormalizeCount(int raw) => raw <= 0 ? 1 : raw;

		public static bool IsPersistent(int count) => count >= 9999;

		public static HeroControlResistOnceDecision Evaluate(bool blocked, bool isMarker, int remaining)
		{
			if (IsPersistent(remaining))
			{
				return new HeroControlResistOnceDecision { RemainingCount = remaining };
			}
			return remaining <= 1
				? new HeroControlResistOnceDecision { ConsumeMarker = true }
				: new HeroControlResistOnceDecision { DecrementMarker = true, RemainingCount = remaining - 1 };
		}
	}

	/// <summary>
	/// Applies the buff effects that are more than a stat change.
	/// </summary>
	public class BuffHelper : SingleComponent<BuffHelper>
	{
		public void AddBuff(BuffData son, SubUnit unit, SubUnit from)
		{
			unit.BuffComponent?.AddRefBuff(son, from, true, true);
		}

		/// <summary>
		/// True when the type has its own handler here: ImmuneBuff turns away the buff being
		/// added if its type is the one named by Value.
		/// </summary>
		public bool Invoke(BuffType type, BuffData buff, bool isAdd)
		{
			if (type != BuffType.ImmuneBuff)
			{
				return false;
			}
			var incoming = buff.Unit.BattleData.Query<BuffData>("CheckBuff");
			if (isAdd && incoming != null && (int)incoming.Config.BuffType == buff.Value.int_value)
			{
				buff.Unit.BattleData.RemoveOther("CheckBuff");
			}
			return true;
		}

		public void UpdateShield(BuffData buff, bool isAdd, int shield)
		{
			if (isAdd)
			{
				buff.LastIntValue = shield;
				buff.Unit.UnitData.Shield.Set(buff.Id, shield);
			}
			else
			{
				buff.Unit.UnitData.Shield.Remove(buff.Id);
			}
		}

		/// <summary>
		/// Multiplies the stat instead of adding to it.
		/// </summary>
		public void MultiBuff(BuffData buff, bool isAdd)
		{
			int key = (int)buff.Config.BuffType;
			var data = buff.Unit.BattleUnitData;
			Fix64 rate = Fix64.one + buff.Value / Fix64.hundred;
			data.UpdateBuff(key, isAdd ? data.Get(key) * rate : data.Get(key) / rate, true);
		}

		/// <summary>
		/// The stat counts the buff's stacks.
		/// </summary>
		public void DoCount(BuffData buff, bool isAdd, int oldCount)
		{
			buff.Unit.BattleUnitData.UpdateBuff((int)buff.Config.BuffType, isAdd ? buff.RefCounter.RefCount - oldCount : -buff.RefCounter.RefCount, false);
		}

		/// <summary>
		/// The stat counts the buff's uses.
		/// </summary>
		public void DoUseCount(BuffData buff, bool isAdd)
		{
			buff.Unit.BattleUnitData.UpdateBuff((int)buff.Config.BuffType, isAdd ? 1 : -buff.UseCount - 1, false);
		}

		/// <summary>
		/// Turns the target to the caster's side; bosses don't turn.
		/// </summary>
		public bool AddMutiny(SubUnit target, SubUnit caster)
		{
			if (target.IsBoss || caster == null)
			{
				return false;
			}
			target.IsEnemy = caster.IsEnemy;
			return true;
		}
	}
}
