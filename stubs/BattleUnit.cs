// Stands in for the battle engine's units and teams: unit and team descriptions built from the
// UnitConfig table and team records, the live battle units with their life, shields, movement
// and a plain fighting routine (cast ready skills, else walk to the nearest enemy and hit it).
// Only what the battle code calls, each doing the plain thing its name says.
using ETModel;

namespace ETHotfix
{
	public enum UnitType
	{
		Soldier,
		Hero,
		Safeguard,
		Device,
		Summon,
		Reinforcements,
		Armor,
		Turret,
	}

	public enum UnitState
	{
		Idle,
		Run,
		Attack,
	}

	public enum UnitSite
	{
		Land,
		Air,
	}

	public enum AtkType
	{
		Physics,
		Magic,
	}

	public enum DmgType
	{
		Physics,
		Magic,
		NoDefence,
		Live,
	}

	public enum UnitAttrType
	{
		Atn,
		Int,
		Hp,
		Toughness,
		Control,
		CritDamage,
	}

	public enum AbilityTag
	{
		倒戈状态,
	}

	public class UnitHelper : SingleComponent<UnitHelper>
	{
		public string GetUnitFullName(int unitId) => $"{UnitConfigCategory.Instance.Get(unitId)?.Name}({unitId})";

		public string GetUnitTopName(int unitId) => UnitConfigCategory.Instance.Get(unitId)?.Name;
	}

	/// <summary>
	/// The buff templates of a unit or team, by kind and sub-kind.
	/// </summary>
	public class BattleBuffData
	{
		private readonly Dictionary<(AttrBuffType, int), List<BuffData>> m_Buffs = new Dictionary<(AttrBuffType, int), List<BuffData>>();

		public void Add(AttrBuffType kind, int sub, BuffData buff)
		{
			if (!m_Buffs.TryGetValue((kind, sub), out var list))
			{
				m_Buffs[(kind, sub)] = list = new List<BuffData>();
			}
			list.Add(buff);
		}

		/// <summary>
		/// The templates of the kind, null when none; the caller disposes the array.
		/// </summary>
		public ArrayX<BuffData> GetBuffs(AttrBuffType kind, int sub = 0)
		{
			return m_Buffs.TryGetValue((kind, sub), out var list) ? new ArrayX<BuffData>(list) : null;
		}
	}

	public class UnitBattleInfo
	{
		public BattleBuffData Buffs { get; } = new BattleBuffData();
	}

	/// <summary>
	/// A unit's live stat table, by stat key.
	/// </summary>
	public class BattleUnitData
	{
		private readonly Dictionary<int, Fix64> m_Values = new Dictionary<int, Fix64>();

		public Fix64 Get(int key) => m_Values.TryGetValue(key, out var v) ? v : Fix64.zero;

		public void UpdateBuff(int key, Fix64 value, bool isSet, bool isReduce = false)
		{
			m_Values[key] = isSet ? value : Get(key) + value;
		}
	}

	/// <summary>
	/// A unit's battle flags and values by key.
	/// </summary>
	public class UnitBattleData : DData
	{
		public void SetOther(string key, object value) => Set(key, value);

		public bool ExistKey(string key) => ContainsKey(key);

		public void RemoveOther(string key) => Remove(key);
	}

	/// <summary>
	/// A unit's shields by the buff that gave them; damage takes them first, oldest first.
	/// </summary>
	public class ShieldData
	{
		private readonly Dictionary<long, int> m_Shields = new Dictionary<long, int>();

		public int TotalRemainShield => m_Shields.Values.Sum();

		public void Set(long id, int shield) => m_Shields[id] = shield;

		public void Remove(long id) => m_Shields.Remove(id);

		public void ClearShields(SubUnit unit) => m_Shields.Clear();

		/// <summary>
		/// Takes the fraction off each shield; returns what was taken.
		/// </summary>
		public int DirectReduceShieldsByPercent(Fix64 fraction, SubUnit unit)
		{
			int removed = 0;
			foreach (var id in m_Shields.Keys.ToArray())
			{
				int cut = (m_Shields[id] * fraction).int_value;
				m_Shields[id] -= cut;
				removed += cut;
			}
			return removed;
		}

		/// <summary>
		/// The part of the damage the shields did not take.
		/// </summary>
		public int Absorb(int damage)
		{
			foreach (var id in m_Shields.Keys.ToArray())
			{
				int cut = Math.Min(damage, m_Shields[id]);
				m_Shields[id] -= cut;
				damage -= cut;
			}
			return damage;
		}
	}

	public class Ability
	{
		private readonly Dictionary<AbilityTag, int> m_Counts = new Dictionary<AbilityTag, int>();

		public int Get(AbilityTag tag) => m_Counts.TryGetValue(tag, out var n) ? n : 0;

		public void AddAbility(AbilityTag tag, int n) => m_Counts[tag] = Get(tag) + n;

		public void SubAbility(AbilityTag tag, int n) => m_Counts[tag] = Get(tag) - n;
	}

	public class DisplayConfig
	{
		public Fix64 BodyWidth { get; set; }
		public Fix64 ArmorWidth { get; set; }
	}

	/// <summary>
	/// A unit's description in a battle, from its slot record {Slot, UnitId, IID} and UnitConfig.
	/// </summary>
	public class UnitData
	{
		public long Id { get; private set; }
		public int UnitId { get; private set; }
		public int Slot { get; private set; }
		public UnitConfig Config { get; private set; }
		public TeamData TeamData { get; private set; }
		public SubUnit SubUnit { get; set; }
		public UnitBattleInfo BattleData { get; } = new UnitBattleInfo();
		public BattleUnitData BattleUnitData { get; } = new BattleUnitData();
		public CharacterAttr UnitAttr { get; private set; }
		public ShieldData Shield { get; } = new ShieldData();
		public Ability Ability { get; } = new Ability();
		public DisplayConfig DisplayCfg { get; } = new DisplayConfig();
		public long Power { get; private set; }

		public bool IsHero => Config.IsHero;
		public bool IsMonster => !IsHero && TeamData is BattleTeamData { IsPlayer: false };
		public bool IsComponent => Config.UnitType == UnitType.Device;
		public bool IsCastle => TeamData?.Castle == this;
		public bool IsCastleUnit => IsGuard || IsArmor;
		public bool IsCastleTarget => false;
		public bool IsGuard => false;
		public bool IsArmor => Config.UnitType == UnitType.Armor;
		public bool IsArmy => ParentData != null;
		public bool IsSummon => Config.UnitType == UnitType.Summon;
		public UnitData ParentData => null;
		public int UnitJob => Config.UnitJob;
		public int Site => Config.Site;
		public AtkType AtkType => Config.AtkType;
		public bool IsClose => Config.Range <= 1;
		public bool CantRelive => Config.CantRelive;
		public bool InterruptAttack { get; set; }
		public int MutinyNum => Ability.Get(AbilityTag.倒戈状态);
		public Action MutinyOverAction { get; set; }

		public Fix64 Attack => UnitAttr.Get(UnitAttrType.Atn) + UnitAttr.Get(UnitAttrType.Int);
		public Fix64 Hp => UnitAttr.Get(UnitAttrType.Hp);
		public Fix64 Control => UnitAttr.Get(UnitAttrType.Control);
		public Fix64 CritDamage => UnitAttr.Get(UnitAttrType.CritDamage);

		public Fix64 GetBuffValue(int key) => BattleUnitData.Get(key);

		public static T Create<T>(TeamData owner, TeamData team, DData slotDb) where T : UnitData, new()
		{
			var unit = new T
			{
				Id = slotDb.QueryLong("IID"),
				UnitId = slotDb.QueryInt("UnitId"),
				Slot = slotDb.QueryInt("Slot"),
				TeamData = team,
			};
			unit.Config = UnitConfigCategory.Instance.Get(unit.UnitId) ?? throw new InvalidOperationException($"no unit {unit.UnitId}");
			unit.UnitAttr = new CharacterAttr(unit, unit.Config.Attrs);
			unit.Power = unit.Config.Power;
			unit.DisplayCfg.BodyWidth = unit.Config.BodyWidth;
			foreach (int buffId in unit.Config.Buffs)
			{
				unit.BattleData.Buffs.Add(AttrBuffType.AllBuff, 0, BuffData.Create(UnitBuffConfigCategory.Instance.Get(buffId)));
			}
			return unit;
		}

		/// <summary>
		/// Team keys that summoned units don't take: the team's power keys.
		/// </summary>
		public static bool FilterSummonKey(string attrKey) => attrKey.StartsWith("Power", StringComparison.Ordinal);
	}

	public class HomeGuardUnitData : UnitData
	{
	}

	public class TeamData
	{
		public UnitBattleInfo BattleData { get; } = new UnitBattleInfo();
		public UnitData Castle { get; set; }
		public AttrGroups Groups { get; } = new AttrGroups();
		public bool IsCastle => Castle != null;
		/// <summary>
		/// The defender's team, standing on the right.
		/// </summary>
		public bool IsEnemy { get; set; }
		public BaseBattleField BattleField { get; set; }

		public SubUnit GetSubUnitByUnitId(int unitId) => BattleField.BattleUnit.Units.FirstOrDefault(u => u.TeamData == this && u.UnitId == unitId);

		/// <summary>
		/// The power of a team record: its units' powers (UnitConfig Power) times one plus its
		/// attack ratio (Attrs G_AtkPercent), which raises the units' attack as much.
		/// </summary>
		public static long GetTempTeamPower(DData fullTeam)
		{
			long power = 0;
			foreach (DData slot in fullTeam.QueryData("team")?.QueryDataList("SlotInfos") ?? new List<DData>())
			{
				power += UnitConfigCategory.Instance.Get(slot.QueryInt("UnitId"))?.Power ?? 0;
			}
			return (long)(power * (1 + (fullTeam.QueryData("Attrs")?.QueryDouble("G_AtkPercent") ?? 0)));
		}

		/// <summary>
		/// Sets the team's attack ratio so that its power comes to target; the power it then has.
		/// </summary>
		public static long GetTempTeamPower2Target(DData fullTeam, long target)
		{
			DData attrs = fullTeam.QueryData("Attrs") ?? new DData();
			attrs.Remove("G_AtkPercent");
			fullTeam.SetData("Attrs", attrs);
			long power = GetTempTeamPower(fullTeam);
			if (power > 0)
			{
				attrs.Set("G_AtkPercent", (double)target / power - 1);
			}
			return GetTempTeamPower(fullTeam);
		}

		/// <summary>
		/// A robot's copy of a team record, with id as its actor.
		/// </summary>
		public static DData CreateRefRobotTeam(long id, DData fullTeam)
		{
			DData robot = DDataHelper.CopyData(fullTeam);
			robot.SetLong("ActorId", id);
			robot.SetBoolean("IsRobot", true);
			return robot;
		}
	}

	public static class UnitTypeHelper
	{
		public static bool IsHero(this UnitType type) => type == UnitType.Hero;
	}

	/// <summary>
	/// A team in a battle: its record Data, its units by slot, their total power and the team's
	/// attributes (Data.Attrs {key: value}) and buffs (Data.Buffs [{Kind, Sub, Id}]).
	/// </summary>
	public class BattleTeamData : TeamData
	{
		/// <summary>
		/// The teams' front lines stand this far either side of 0.
		/// </summary>
		public const int LineX = 3;

		protected int m_Shape;
		protected int m_TeamNo;
		protected DData m_Records;
		protected Dictionary<long, int> m_IID2Slot = new Dictionary<long, int>();
		protected Dictionary<int, long> m_ID2Unit = new Dictionary<int, long>();
		protected Dictionary<long, UnitData> m_Units = new Dictionary<long, UnitData>();
		private readonly SortedDictionary<int, UnitData> m_Slots = new SortedDictionary<int, UnitData>();
		private TeamAttrBinder m_Binder;
		private int m_Rows;

		public DData Data { get; set; }
		public string Name { get; set; }
		public bool IsPlayer { get; set; }
		public long TotalPower { get; private set; }
		public IEnumerable<UnitData> SlotUnits => m_Slots.Values;

		public virtual void Refresh()
		{
			RefreshTeam();
		}

		protected virtual void RefreshTeam()
		{
		}

		public void Reset(bool clear)
		{
			m_IID2Slot.Clear();
			m_ID2Unit.Clear();
			m_Units.Clear();
			m_Slots.Clear();
			m_Binder?.Dispose();
			m_Binder = null;
			TotalPower = 0;
			Data = null;
		}

		/// <summary>
		/// The shape is the number of rows the slots fill, 3 when not set.
		/// </summary>
		public void InitShape()
		{
			m_Rows = m_Shape > 0 ? m_Shape : 3;
		}

		/// <summary>
		/// Where a slot stands: rows across y, columns back from the front line.
		/// </summary>
		public Fix3 GetSlotPos(int slot)
		{
			int x = LineX + slot / m_Rows;
			return Fix3.New(IsEnemy ? x : -x, slot % m_Rows);
		}

		/// <summary>
		/// The team's attributes and buff templates from Data.
		/// </summary>
		public void RefreshFixedAttrs()
		{
			Groups.Groups.Clear();
			var group = new AttrGroup();
			foreach (var kv in Data.QueryData("Attrs") ?? new DData())
			{
				group.Attrs[kv.Key] = PropertyValue.Create(Fix64.New(Convert.ToDouble(kv.Value)), true);
			}
			Groups.Groups[0] = group;
			foreach (var buff in Data.QueryDataList("Buffs") ?? new List<DData>())
			{
				Enum.TryParse(buff.QueryString("Kind"), out AttrBuffType kind);
				BattleData.Buffs.Add(kind, buff.QueryInt("Sub"), BuffData.Create(UnitBuffConfigCategory.Instance.Get(buff.QueryInt("Id"))));
			}
		}

		/// <summary>
		/// Puts the unit in its slot, binds the team's attributes to it (by the binder's plan, or
		/// key by key where the plan does not fit) and counts its power.
		/// </summary>
		public void BindUnit(int slot, UnitData unit, bool refreshAttrs)
		{
			m_Slots[slot] = unit;
			if (refreshAttrs)
			{
				m_Binder ??= TeamAttrBinder.Create(Groups, unit);
				if (!m_Binder.Apply(unit))
				{
					foreach (var group in Groups.Groups.Values)
					{
						foreach (var kv in group.Attrs)
						{
							unit.UnitAttr.Refresh(kv.Key, kv.Value);
						}
					}
				}
			}
			TotalPower += unit.Power;
		}
	}

	public class BasicUnit : Entity
	{
		public SubUnit Unit { get; set; }
	}

	public static class UnitFactory
	{
		/// <summary>
		/// Builds the unit's parts anew, as after a revive: a fresh buff component.
		/// </summary>
		public static void Create(SubUnit unit, UnitType type)
		{
			unit.Logic.GetComponent<UnitBuffComponent>()?.Dispose();
			unit.Logic.AddBattleComponent<UnitBuffComponent>();
		}
	}

	public class LifeComponent
	{
		private readonly SubUnit m_Unit;

		public int Hp { get; set; }

		public LifeComponent(SubUnit unit)
		{
			m_Unit = unit;
		}

		public void FixHp(int hp, bool isRelive, bool isShow, bool isLog)
		{
			Hp = Math.Min(hp, m_Unit.MaxHp);
		}
	}

	/// <summary>
	/// Walking, fleeing and being thrown; speed in units a second.
	/// </summary>
	public class MoveComponent
	{
		/// <summary>
		/// A thrown unit falls this high a second.
		/// </summary>
		public const int FallSpeed = 5;

		private static readonly Fix64 s_Frame = Fix64.New(FrameTimer.FrameMs) / 1000;
		private readonly SubUnit m_Unit;
		private Fix64 m_SpeedRate = Fix64.one;
		private Fix64 m_EscapeTime;
		private int m_EscapeDir;
		private Fix64 m_FlyTime;

		public MoveComponent(SubUnit unit)
		{
			m_Unit = unit;
		}

		public Fix64 Speed => m_Unit.RefData.Speed * m_SpeedRate;
		public bool IsEscaping => m_EscapeTime > 0;
		public bool IsFlying => m_FlyTime > 0;

		public void RefreshBuffSpeed(Fix64 delta, bool isAdd)
		{
			m_SpeedRate += isAdd ? delta : -delta;
		}

		public void PlayEscape(Fix64 time, int dir, long fromId)
		{
			m_EscapeTime = time;
			m_EscapeDir = dir;
		}

		public void PlayEscape(Fix64 time, Fix3 fromPos, long fromId)
		{
			PlayEscape(time, m_Unit.Position.x >= fromPos.x ? 1 : -1, fromId);
		}

		/// <summary>
		/// Pushes the unit along x unless its buffs resist the control; direction 0 pushes it
		/// back against its facing.
		/// </summary>
		public void PlayHitBack(Fix64 distance, int dir, long fromId)
		{
			if (m_Unit.BuffComponent?.GetControl(null, BuffType.HitBack, fromId) == true)
			{
				return;
			}
			m_Unit.Position += Fix3.New(distance * (dir == 0 ? -m_Unit.Forward : dir), Fix64.zero);
		}

		public void PlayHitBack(Fix64 distance, Fix3 pos, long fromId)
		{
			PlayHitBack(distance, m_Unit.Position.x >= pos.x ? 1 : -1, fromId);
		}

		/// <summary>
		/// A push that also throws the unit up: it can't act until it has fallen.
		/// </summary>
		public void PlayHitFly(Fix64 distance, Fix64 high, int dir, long fromId)
		{
			if (m_Unit.BuffComponent?.GetControl(null, BuffType.HitBack, fromId) == true)
			{
				return;
			}
			m_Unit.Position += Fix3.New(distance * dir, Fix64.zero);
			m_FlyTime = high / FallSpeed;
		}

		public void Walk(int dir)
		{
			m_Unit.Position += Fix3.New(Speed * s_Frame * dir, Fix64.zero);
			m_Unit.SetUnitState(UnitState.Run);
		}

		/// <summary>
		/// One frame of a flight or a flee; false when the unit is free to act.
		/// </summary>
		public bool Update()
		{
			if (m_FlyTime > 0)
			{
				m_FlyTime -= s_Frame;
				return true;
			}
			if (m_EscapeTime > 0)
			{
				m_EscapeTime -= s_Frame;
				Walk(m_EscapeDir);
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// A live battle unit.
	/// </summary>
	public class SubUnit
	{
		private readonly Dictionary<long, (string evt, Action<long> handler)> m_Subscribes = new Dictionary<long, (string, Action<long>)>();
		private long m_NextAttack;
		private bool m_CustomAI;

		public long Id { get; private set; }
		public int UnitId => UnitData.UnitId;
		public BasicUnit Logic { get; private set; }
		public BaseBattleField BattleField { get; private set; }
		public BattleType BattleType => BattleField.BattleType;
		public UnitData UnitData { get; private set; }
		public UnitConfig RefData => UnitData.Config;
		public TeamData TeamData => UnitData.TeamData;
		public SubUnit Castle => TeamData.Castle?.SubUnit;
		public UnitBuffComponent BuffComponent { get; set; }
		public SkillComponent SkillComponent { get; private set; }
		public MoveComponent MoveComponent { get; private set; }
		public LifeComponent LifeComponent { get; private set; }
		public BattleUnitData BattleUnitData => UnitData.BattleUnitData;
		public UnitBattleData BattleData { get; } = new UnitBattleData();

		public Fix3 Position { get; set; }
		public Fix3 HeadPos => Position + Fix3.up * RefData.Height;
		public Fix3 CenterPos => Position + Fix3.up * (RefData.Height / 2);
		public int Forward { get; private set; }
		public bool FlipX => Forward < 0;
		public bool IsRight => TeamData.IsEnemy;
		public UnitState UnitState { get; private set; }
		public bool IsEnemy { get; set; }
		public bool IsDie { get; private set; }
		public int DieCount { get; private set; }
		public bool InRelive { get; set; }
		public bool IsBoss => RefData.IsBoss;
		public bool IsSummon => UnitData.IsSummon;
		public bool IsCastle => UnitData.IsCastle;
		public bool IsArmor => UnitData.IsArmor;
		public long MasterID => 0;
		public UnitType UnitType => RefData.UnitType;
		public int MaxHp => UnitData.Hp.int_value;
		public int Hp => LifeComponent.Hp;
		public int LastDamage { get; private set; }

		public event Action OnDead;
		public Action<SubUnit> OnDamageAction;

		public static SubUnit Create(BaseBattleField battle, BattleTeamData team, UnitData unitData)
		{
			var unit = new SubUnit { Id = unitData.Id, BattleField = battle, UnitData = unitData, IsEnemy = team.IsEnemy };
			unitData.SubUnit = unit;
			unit.Logic = new BasicUnit { Unit = unit };
			unit.LifeComponent = new LifeComponent(unit);
			unit.MoveComponent = new MoveComponent(unit);
			unit.SkillComponent = new SkillComponent(unit);
			unit.Init(unitData, team.GetSlotPos(unitData.Slot), false);
			UnitFactory.Create(unit, unit.UnitType);
			return unit;
		}

		/// <summary>
		/// Puts the unit alive at pos with full life, facing the other side.
		/// </summary>
		public void Init(UnitData unitData, Fix3 pos, bool isRelive)
		{
			UnitData = unitData;
			Position = pos;
			Forward = TeamData.IsEnemy ? -1 : 1;
			IsDie = false;
			InRelive = false;
			LifeComponent.Hp = MaxHp;
			UnitState = UnitState.Idle;
		}

		public string GetName() => SingleComponent<UnitHelper>.Instance.GetUnitFullName(UnitId);

		public void SetFlipX(bool flipX) => Forward = flipX ? -1 : 1;

		public void SetUnitState(UnitState state, object arg = null, bool force = false) => UnitState = state;

		/// <summary>
		/// While on, a skill drives the unit and its own fighting routine waits.
		/// </summary>
		public void RefreshCustomeAI(bool on) => m_CustomAI = on;

		public void SubscribeOnce(string evt, Action<long> handler, long key) => m_Subscribes[key] = (evt, handler);

		public void UnsubscribeOnce(long key) => m_Subscribes.Remove(key);

		public void Fire(string evt, long arg)
		{
			foreach (var (e, handler) in m_Subscribes.Values.ToArray())
			{
				if (e == evt)
				{
					handler(arg);
				}
			}
		}

		/// <summary>
		/// Counts an amount the unit dealt to or healed on this unit.
		/// </summary>
		public void DamageCount(SubUnit from, int value, DmgType type, SkillKind kind, object a5, long releaseId, object a7, string tag)
		{
			var key = (from?.Id ?? 0, type);
			BattleField.BattleInfo.Damages[key] = BattleField.BattleInfo.Damages.GetValueOrDefault(key) + value;
		}

		/// <summary>
		/// Damage from a unit: shields first, then life; at 0 the unit dies unless a KeepAlive buff
		/// holds it at 1.
		/// </summary>
		public int Damage(SubUnit from, int damage, DmgType type, long releaseId = 0)
		{
			if (IsDie)
			{
				return 0;
			}
			if (BuffComponent?.Invincible == true)
			{
				damage = 0;
			}
			damage = Math.Min(UnitData.Shield.Absorb(damage), Hp);
			LifeComponent.Hp -= damage;
			LastDamage = damage;
			DamageCount(from, damage, type, SkillKind.Normal, null, releaseId, null, null);
			OnDamageAction?.Invoke(this);
			BuffComponent?.ReleaseBuff(MethodTriggerType.Hited, from, damage);
			BuffComponent?.ReleaseBuff(MethodTriggerType.ChangeHp, from, damage);
			if (Hp <= 0)
			{
				if (BuffComponent?.KeepAlive == true)
				{
					LifeComponent.Hp = 1;
				}
				else
				{
					Die();
				}
			}
			return damage;
		}

		/// <summary>
		/// Kills the unit whatever its life and shields; returns the life it took.
		/// </summary>
		public int ForceDead(long attackerId, long releaseId)
		{
			int damage = Hp;
			LifeComponent.Hp = 0;
			DamageCount(BattleField.GetUnit(attackerId, true), damage, DmgType.NoDefence, SkillKind.Normal, null, releaseId, null, null);
			Die();
			return damage;
		}

		/// <summary>
		/// The unit dies: Dead buffs fire, then its buffs go but the KeepDead ones.
		/// </summary>
		private void Die()
		{
			IsDie = true;
			DieCount++;
			UnitState = UnitState.Idle;
			BuffComponent?.ReleaseBuff(MethodTriggerType.Dead);
			OnDead?.Invoke();
			BuffComponent?.ClearBuffs();
			BattleField.BattleUnit.RefreshDieUnits();
			BattleField.MsgManager.Publish("UnitAliveState", Id, false);
		}

		/// <summary>
		/// One frame of the unit's own routine.
		/// </summary>
		public void Update()
		{
			if (IsDie)
			{
				return;
			}
			SkillComponent.Update();
			if (MoveComponent.Update() || m_CustomAI)
			{
				return;
			}
			if (BuffComponent?.UnableSkill != true && SkillComponent.ReleaseReady())
			{
				return;
			}
			var enemy = BattleField.FightComponent.GetEnemyUnit(Id);
			if (enemy == null)
			{
				return;
			}
			int dir = enemy.Position.x > Position.x ? 1 : -1;
			if (Fix64.Abs(enemy.Position.x - Position.x) > RefData.Range)
			{
				if (BuffComponent?.UnableMove != true)
				{
					MoveComponent.Walk(dir);
				}
				return;
			}
			long now = BattleField.FrameTimer.Time;
			if (RefData.AtkInterval <= 0 || BuffComponent?.UnableAtk == true || now < m_NextAttack)
			{
				return;
			}
			m_NextAttack = now + RefData.AtkInterval.MicroSec();
			if (UnitData.InterruptAttack)
			{
				UnitData.InterruptAttack = false;
				return;
			}
			SetUnitState(UnitState.Attack);
			int damage = (UnitData.Attack * (Fix64.one + UnitData.GetBuffValue((int)BuffType.Atk))).int_value;
			BuffComponent?.ReleaseBuff(MethodTriggerType.Attack, enemy, damage);
			enemy.Damage(this, damage, UnitData.AtkType == AtkType.Magic ? DmgType.Magic : DmgType.Physics);
		}
	}
}
