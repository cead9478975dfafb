/*
 * Keeps every buff on one battle unit and applies or undoes their effects on its stats, movement
 * and control state. Buffs come in through the AddBuff overloads, AddRefBuff, or InitBuff at
 * battle start, and all of them pass through AddBuffCore. AddBuffCore can veto, shorten or block a
 * buff before indexing it by instance id, config id, buff type and trigger type. Types below 100
 * are exclusive: RefreshBuffCore sorts each type and keeps one winner applied through InvokeBuff,
 * while the other buffs stack through InvokeOnceBuffCore. ReleaseBuff fires buffs for a trigger,
 * and removal or ClearBuffs reverses effects and returns pooled collections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// Component attached under a unit's BasicUnit; it links itself to the SubUnit as BuffComponent
	/// in OnAwake and unlinks in OnDisposed.
	/// </summary>
	[HideInHierarchy]
    public class UnitBuffComponent : BattleComponent
    {
        /// <summary>
        /// Count of applied abnormal buffs. AddBuffCore, RemoveBuffEx and RemoveBuffEffect raise
        /// and lower it for stacking buffs, and RefreshBuffCore does so for exclusive types below
        /// 50, so InAbnormal stays true while any such buff is applied.
        /// </summary>
        private int m_InAbnormalNum;
        /// <summary>
        /// Count of applied all-control buffs, kept in step with m_InAbnormalNum by the same code
        /// paths; it backs InControl.
        /// </summary>
        private int m_ControlNum;

        private SubUnit m_Unit;
        /// <summary>
        /// Set once battle start has run InitBuff. OnBattleUpdateCore does nothing until then, and
        /// OnStartBattle uses it to skip a second start in a local hero drill presentation.
        /// </summary>
        private bool m_IsInit;
        /// <summary>
        /// Set by ClearBuffs. While it is true, RemoveBuffEx only drops indexes without undoing
        /// effects, and InvokeOnceBuffCore skips new additions unless they trigger on Dead or carry
        /// IgnoreDead.
        /// </summary>
        private bool m_InDispose;

        /// <summary>
        /// Maps instance id to buff and decides what counts as registered. Every index below is
        /// created lazily from Pools on the first add and released in ClearBuffs once the component
        /// is disposed.
        /// </summary>
        private Dictionary<long, BuffData> m_BuffDatas;

        /// <summary>
        /// Maps config id to the instance ids created from that config, for RemoveBuffByRefId and
        /// ExistBuffByRefId; RemoveKey pools an emptied list and removes its key.
        /// </summary>
        private Dictionary<int, List<long>> m_IdBuffs;

        /// <summary>
        /// Maps BuffType value to instance ids. For exclusive types (below 100), RefreshBuffCore
        /// keeps this list sorted so index 0 is the winner, and GetBuff(BuffType) reads only that
        /// head.
        /// </summary>
        private Dictionary<int, List<long>> m_TypeBuffs;
        /// <summary>
        /// Maps MethodTriggerType value to instance ids; ReleaseBuffCore snapshots and walks these
        /// lists.
        /// </summary>
        private Dictionary<int, List<long>> m_TriggerBuffs;
        /// <summary>
        /// For each exclusive type, the instance id whose effect is currently applied, or 0 when
        /// none is. RefreshBuffCore compares it with the sorted winner to decide what to undo and
        /// what to apply.
        /// </summary>
        private Dictionary<int, long> m_TypeUseBuffs;
        /// <summary>
        /// Incremented on each add that gets past the checks and stamped on the buff as
        /// AddSequence, which gives arrival order; TryResistControlByMarker prefers the oldest
        /// marker by it.
        /// </summary>
        private long m_AddSequence;

        /// <summary>
        /// Maps instance id to a position whose x is a reference x coordinate and whose y is an
        /// allowed distance. SetCheckAreaBuff fills it and each battle frame checks it.
        /// </summary>
        private Dictionary<long, Vector3> m_CheckBuff;

        /// <summary>
        /// These flags test buff types through ExistBuff(BuffType), so each one is true only when
        /// an active buff heads that type's list. For example, a unit with an active Frozen buff
        /// can't move, attack or cast.
        /// </summary>
        public bool UnableMove => ExistBuff(BuffType.Dazy) || ExistBuff(BuffType.DazyAll) || ExistBuff(BuffType.Frozen) || ExistBuff(BuffType.Imprison) || ExistBuff(BuffType.Dread) || ExistBuff(BuffType.CantAction) || ExistBuff(BuffType.OffField);
        public bool UnableAtk => ExistBuff(BuffType.Dazy) || ExistBuff(BuffType.DazyAll) || ExistBuff(BuffType.Frozen) || ExistBuff(BuffType.Imprison) || ExistBuff(BuffType.CantAtk) || ExistBuff(BuffType.Dread) || ExistBuff(BuffType.CantAction) || ExistBuff(BuffType.OffField);
        public bool UnableSkill => ExistBuff(BuffType.Dazy) || ExistBuff(BuffType.DazyAll) || ExistBuff(BuffType.Frozen) || ExistBuff(BuffType.Slience) || ExistBuff(BuffType.CantAction) || ExistBuff(BuffType.StopSkill) || ExistBuff(BuffType.OffField);
        public bool UnableRelive => ExistBuff(BuffType.CantRelive) || ExistBuff(BuffType.TrialNoRelive);
        public bool UnableSkillPass => ExistBuff(BuffType.DazyAll) || ExistBuff(BuffType.CantCooldown) || ExistBuff(BuffType.StopSkill) || ExistBuff(BuffType.OffField);
        public bool UnableHit => ExistBuff(BuffType.Blindness);
        public bool SlowDown => ExistBuff(BuffType.Slow);
        public bool Invincible => ExistBuff(BuffType.Invincible);

        public bool KeepAlive => ExistBuff(BuffType.KeepAlive);

        public int InAbnormalNum => m_InAbnormalNum;
        /// <summary>
        /// True while any abnormal buff is counted; this relies on every increment being matched by
        /// a decrement on removal.
        /// </summary>
        public bool InAbnormal => m_InAbnormalNum > 0;
        public bool InControl => m_ControlNum > 0;

        public int ControlNum => m_ControlNum;

        /// <summary>
        /// Binds to the owning SubUnit. For units in a battle, it runs OnStartBattle now if the
        /// battle is already on, or when the StartBattle message arrives, and it hooks the
        /// per-frame area check. For units with BattleType.None, OnAwake neither initialises buffs
        /// nor hooks the frame update.
        /// </summary>
        protected override void OnAwake()
        {
            m_Unit = GetParent<BasicUnit>().Unit as SubUnit;
            m_Unit.BuffComponent = this;
            m_InAbnormalNum = 0;
            m_ControlNum = 0;
            m_InDispose = false;
            m_IsInit = false;
            if (m_Unit.BattleType != BattleType.None)
            {
                if (!m_Unit.BattleField.InBattle)
                {
                    this.Subscribe( "StartBattle", OnStartBattle);
                }
                else
                {
                    OnStartBattle();
                }
                m_Unit.BattleField.FrameTimer.BattleFrameUpdate += OnBattleUpdate;
            }
        }

        /// <summary>
        /// Unhooks the frame callback before ClearBuffs. Since the component is disposed by then,
        /// ClearBuffs removes every buff, KeepDead ones included, and releases all pooled indexes.
        /// </summary>
        protected override void OnDisposed()
        {
            base.OnDisposed();
            m_IsInit = false;
		    if (m_Unit.BattleType != BattleType.None)
            {
			    m_Unit.BattleField.FrameTimer.BattleFrameUpdate -= OnBattleUpdate;
		    }
			ClearBuffs();
			// The unit link is cleared last because ClearBuffs undoes effects through m_Unit.
			m_Unit.BuffComponent = null;
			m_Unit = null;
        }

        public void OnBattleUpdate()
        {
            OnBattleUpdateCore();
        }

        private void OnBattleUpdateCore()
        {
            if (!m_Unit.BattleField.InBattle || !m_IsInit)
            {
                return;
            }
            // Area-bound buffs are removed once the unit's x is farther from the stored x than the
            // stored y. For example, with a stored (10, 3) and the unit at x = 14, 4 > 3, so the
            // buff goes. ExistBuff skips entries for buffs already gone, but they stay in the map.
            if (m_CheckBuff != null)
            {
				foreach (KeyValuePair<long, Vector3> kv in m_CheckBuff)
				{
					if (ExistBuff(kv.Key) && Fix64.Abs(kv.Value.x - m_Unit.Position.x) > (Fix64)kv.Value.y)
					{
                        RemoveBuff(kv.Key);
					}
				}
			}
        }

        /// <summary>
        /// Runs InitBuff once per start. In a local hero drill presentation, a repeated start after
        /// PrepareHeroDrill has already initialised is ignored so buffs aren't added twice; the
        /// presentation's initial state is then applied on top.
        /// </summary>
        private void OnStartBattle()
        {
            if (BattleField is HeroDrillBattleField heroDrillBattleField)
            {
                if (heroDrillBattleField.IsLocalPresentation && m_IsInit)
                {
                    return;
                }
            }
            m_IsInit = true;
            InitBuff();
            (BattleField as HeroDrillBattleField)?.ApplyPresentationInitialState(m_Unit);
        }

        /// <summary>
        /// Lets a local hero drill presentation initialise buffs before the battle starts; it does
        /// nothing once initialisation has happened.
        /// </summary>
        public void PrepareHeroDrill()
        {
            if (BattleField is HeroDrillBattleField heroDrillBattleField && heroDrillBattleField.IsLocalPresentation && !m_IsInit)
            {
                OnStartBattle();
            }
        }

        /// <summary>
        /// Collects buffs from the unit's own data, from its team's data (type, job and global
        /// buffs) and from the camp teams given by GetCampTeamsByUnit, all added with isInvoke
        /// false. Exclusive types are refreshed once at the end, so each type applies only its
        /// final winner rather than every intermediate one.
        /// </summary>
        private void InitBuff()
        {
            if (m_Unit == null)
            {
                return;
            }
            // GetBuffs returns a pooled ArrayX or null; each non-null result is disposed after
            // use, here and in AddTeamBuff.
            ArrayX<BuffData> buffs = m_Unit.UnitData.BattleData.Buffs.GetBuffs(AttrBuffType.AllBuff);
            if (buffs != null)
			{
                for (int i = 0; i < buffs.Count; i++)
                {
					AddRefBuff(buffs[i], m_Unit, false);
                }
                buffs.Dispose();
            }
			//不管不可用战队都加上类型和全局buff
			TeamData teamData = m_Unit.UnitData.TeamData;
			BattleBuffData refBuffs = teamData?.BattleData.Buffs;
			if (refBuffs != null)
			{
				// Type buffs for the unit's own unit type come first; heroes also get Safeguard
				// type buffs and components get Device type buffs.
				buffs = refBuffs.GetBuffs(AttrBuffType.TypeBuff, (int)m_Unit.RefData.UnitType);
				AddTeamBuff(buffs, teamData);

				buffs = null;
				if (m_Unit.UnitData.IsHero)
				{
					buffs = refBuffs.GetBuffs(AttrBuffType.TypeBuff, (int)UnitType.Safeguard);                    
				}
				else if (m_Unit.UnitData.IsComponent)
				{
					buffs = refBuffs.GetBuffs(AttrBuffType.TypeBuff, (int)UnitType.Device);
				}
				AddTeamBuff(buffs, teamData);

                // A summon whose configured type isn't Summon also receives Soldier type buffs.
                if (m_Unit.IsSummon && m_Unit.RefData.UnitType != UnitType.Summon)
                {
                    buffs = refBuffs.GetBuffs(AttrBuffType.TypeBuff, (int)UnitType.Soldier);
                    AddTeamBuff(buffs, teamData);
                }

				buffs = refBuffs.GetBuffs(AttrBuffType.JobBuff, (int)m_Unit.UnitData.UnitJob);
				AddTeamBuff(buffs, teamData);

				buffs = refBuffs.GetBuffs(AttrBuffType.AllBuff);
				AddTeamBuff(buffs, teamData);
			}

            // For each team returned, one buff set is chosen by what the unit is, checked in the
            // order castle, hero, monster. A unit that is none of these gets nothing from these
            // teams, because AddTeamBuff returns on null.
            List<TeamData> teams = BattleField.GetCampTeamsByUnit(true, m_Unit);
            for (int i = 0; i < teams.Count; i++)
            {
                teamData = teams[i];
                refBuffs = teamData?.BattleData.Buffs;
                if (refBuffs != null)
                {
                    buffs = null;
                    if (m_Unit.UnitData.IsCastle)
                    {
                        buffs = refBuffs.GetBuffs(AttrBuffType.EnemyCastleBuff);
					}
                    else if (m_Unit.UnitData.IsHero)
                    {
                        buffs = refBuffs.GetBuffs(AttrBuffType.EnemyHeroBuff);
                    }
					else if (m_Unit.UnitData.IsMonster)
					{
                        buffs = refBuffs.GetBuffs(AttrBuffType.EnemyMonsterBuff);
					}
					AddTeamBuff(buffs, teamData);
				}
            }

			// With isInvoke false, AddBuffCore indexed exclusive buffs without applying them.
			// Refreshing with the head of each type list now sorts the type and applies its
			// winner. Stacking types are passed as well, but RefreshBuffCore returns at once for
			// them.
			if (m_TypeBuffs != null)
			{
				DictionaryExtend.Foreach(m_TypeBuffs, (type) =>
				{
					if (m_TypeBuffs[type].Count > 0)
					{
						BuffType buffType = (BuffType)type;
						BuffData buffData = GetBuff(m_TypeBuffs[type][0]);
						RefreshBuff(buffType, buffData, true);
					}
				});
			}
		}

        /// <summary>
        /// Adds team-level buffs, passing the team's castle unit to AddRefBuff as the target unit.
        /// If this unit or the castle is missing, the array is still disposed and nothing is added.
        /// </summary>
        private void AddTeamBuff(ArrayX<BuffData> buffs, TeamData teamData)
        {
            if (buffs == null)
            {
                return;
            }
            if (m_Unit == null || teamData.Castle?.SubUnit == null)
            {
                buffs.Dispose();
                return;
            }
            SubUnit castle = teamData.Castle.SubUnit;
            for (int j = 0; j < buffs.Count; j++)
            {
                AddRefBuff(buffs[j], castle, false);
            }
            buffs.Dispose();
        }
        
        /// <summary>
        /// Creates a buff from config and adds it through AddBuffCore with the default control
        /// checks; a zero id is ignored.
        /// </summary>
        public void AddBuff(int buffId, SubUnit targetUnit, bool isInvoke = true)
		{
            if (buffId == 0)
			{
                return;
			}
			UnitBuffConfig buffConfig = UnitBuffConfigCategory.Instance.Get(buffId);
			BuffData buffData = BuffData.Create(buffConfig, this);
            buffData.SetUnit(m_Unit, targetUnit);
			AddBuff(buffData, isInvoke);
		}

		/// <summary>
		/// Same as AddBuff(int, …), but the caller chooses noControl; false skips GetControl and
		/// the boss halving of negative Atk values.
		/// </summary>
		public void AddBuffSetControl(int buffId, SubUnit targetUnit, bool isInvoke = true, bool noControl = true)
		{
            if (buffId == 0)
            {
                return;
            }
			UnitBuffConfig buffConfig = UnitBuffConfigCategory.Instance.Get(buffId);
			BuffData buffData = BuffData.Create(buffConfig, this);
            buffData.SetUnit(m_Unit, targetUnit);
            AddBuff(buffData, isInvoke, noControl);
		}

		/// <summary>
		/// Unlike the other int overloads, this has no zero check. The id passed to SetUnit is the
		/// id argument when positive, otherwise the config id itself.
		/// </summary>
		public void AddBuffEx(int buffId, SubUnit targetUnit, bool isInvoke = true, long id = 0)
        {
			UnitBuffConfig buffConfig = UnitBuffConfigCategory.Instance.Get(buffId);
			//创建buff以后给内部自动销毁，buff内部使用
			BuffData buffData = BuffData.Create(buffConfig, null);
			buffData.Parent = this;
            buffData.SetUnit(m_Unit, targetUnit, id > 0 ? id : buffId);
			AddBuff(buffData, isInvoke);
		}

        /// <summary>
        /// Clones a template buff into a new instance owned by this component; the template is
        /// bound to the battle and initialised the first time it is used. Unless isRandom is set,
        /// the clone reuses the template's Id, so adding the same template twice replaces the
        /// earlier entry in m_BuffDatas; IsRegisteredBuff guards removal against that.
        /// </summary>
        public void AddRefBuff(BuffData refBuff, SubUnit targetUnit, bool isInvoke = true, bool isRandom = false)
		{
            if (refBuff.BattleField == null)
            {
                refBuff.SetBattle(BattleField);
                refBuff.OnInit();
            }
            BuffData buffData = BuffData.Create(refBuff.Config);
            buffData.Parent = this;
            buffData.Copy(refBuff);
			SingleComponent<SkillHelper>.Instance.RefreshBuff(buffData, refBuff.FromSkillRelease, false);

            // A custom son buff is copied in full and attached as a new son; otherwise the son
            // data is copied onto the clone's own son.
            if (refBuff.SonBuffData != null && refBuff.IsCustomSon)
            {
                buffData.AddSonBuff(refBuff.SonBuffData.CopyFull(), true, false);
            }
            else if (refBuff.SonBuffData != null)
            {
                buffData.CopySonBuff(refBuff.SonBuffData);
            }

            if (buffData.BindBuffData != null)
            {
                buffData.CopyBindBuff(refBuff.BindBuffData);
            }
            // The clone is marked as main skill when the template already was, or when the release
            // it came from is a main skill release.
            if (buffData.FromMainSkill || SingleComponent<SkillHelper>.Instance.IsMainSkillRelease(BattleField, refBuff.FromSkillRelease))
            {
                buffData.MarkFromMainSkill();
            }
            buffData.SetUnit(m_Unit, targetUnit, isRandom ? BattleField.IDGenerater.Get() : refBuff.Id);
			AddBuff(buffData, isInvoke);
		}

        /// <summary>
        /// Public entry for an already built buff; passing noControl false skips the control checks
        /// in AddBuffCore.
        /// </summary>
        public void AddBuff(BuffData buffData, bool isInvoke, bool noControl = true)
        {
            AddBuffCore(buffData, isInvoke, noControl);
        }

        /// <summary>
        /// The central add path runs veto hooks, a property check, control blocking, control
        /// duration scaling, indexing, activation and then the effect. Every early exit disposes
        /// the buff; on a GetControl block, GetControl has already disposed it.
        /// </summary>
        private void AddBuffCore(BuffData buffData, bool isInvoke, bool noControl = true)
        {
            if (buffData.IsDisposed)
            {
                return;
            }
            if (m_Unit == null)
            {
                buffData.Dispose();
                return;
            }

            // Veto handshake: the buff is parked under CheckBuff and BeforeAddBuff triggers run.
            // If any handler removed the key, the buff is refused and disposed. The key is removed
            // afterwards so the next add starts clean.
            m_Unit.BattleData.SetOther("CheckBuff", buffData);
            ReleaseBuff(MethodTriggerType.BeforeAddBuff, buffData.FromUnit);
            bool isExist = m_Unit.BattleData.ExistKey("CheckBuff");
            if (!isExist)
            {
                buffData.Dispose();
                return;
            }
            m_Unit.BattleData.RemoveOther("CheckBuff");

            // Only untriggered buffs are checked with CheckProp before adding; triggered ones are
            // added regardless.
            if (buffData.TriggerType == MethodTriggerType.None)
            {
                if (!buffData.CheckProp())
                {
                    buffData.Dispose();
                    return;
                }
            }
            if (noControl)
			{
				if (GetControl(buffData, buffData.Config.BuffType))
				{
					return;
				}
				// Bosses take half of a negative Atk buff, so a value of -30 becomes -15; positive
				// values are unchanged.
				if(m_Unit.IsBoss && buffData.Config.BuffType == BuffType.Atk && buffData.Value < 0)
                {
					buffData.Value /= 2;
				}
			}

			// Timed control durations scale by 1 + (source Control - target Toughness), floored at
			// 1 - MaxControlTimeReduce. For example, with Control 0.2, Toughness 0.5 and
			// MaxControlTimeReduce 0.2, the factor is max(0.8, 0.7) = 0.8, so a LastTime of 2
			// becomes 1.6. A missing source counts as Control 0.
			if (buffData.LastTime > 0 && buffData.IsControl)
            {
                Fix64 control = Fix64.zero;
				if (buffData.FromUnit != null && buffData.FromUnit.UnitData != null)
                {
                    control = buffData.FromUnit.UnitData.Control;
                }
                Fix64 toughness = m_Unit.UnitData.UnitAttr.Get(UnitAttrType.Toughness);
                Fix64 addTagTime = control - toughness;
                if (addTagTime != 0)
                {
                    Fix64 addmax = Fix64.one - CommonConfig.MaxControlTimeReduce;
                    buffData.LastTime *= Fix64.Max(addmax, Fix64.one + addTagTime);
                }

                // A duration scaled to zero or below is treated as immunity: the buff is logged
                // and disposed.
                if (buffData.LastTime <= 0)
                {
                    if (GlobalConstant.PrintBattleLog)
                    {
                        m_Unit.BattleField.BattleInfo.AddLog($"[{SingleComponent<UnitHelper>.Instance.GetUnitFullName(m_Unit.UnitId)}]控制时间被缩短至 0，免疫 {buffData.Config.BuffType}", m_Unit.IsEnemy);
                    }
                    buffData.Dispose();
                    return;
                }
            }

			buffData.Parent = this;
			int buffKey = (int)buffData.Config.BuffType;
            int triggerKey = (int)buffData.TriggerType;
            
            // Indexes are created on demand. A config, type or trigger key gets a fresh pooled
            // list the first time it is seen, because RemoveKey drops keys whose lists have
            // emptied.
            if (m_BuffDatas == null)
            {
                m_BuffDatas = Pools.GetDict<long, BuffData>();
            }
			if (m_IdBuffs == null)
			{
				m_IdBuffs = Pools.GetDict<int, List<long>>();
			}
			if (!m_IdBuffs.ContainsKey(buffData.Config.Id))
			{
				m_IdBuffs[buffData.Config.Id] = Pools.GetList<long>();
			}

			if (m_TypeBuffs == null)
            {
                m_TypeBuffs = Pools.GetDict<int, List<long>>();
            }
            if (!m_TypeBuffs.ContainsKey(buffKey))
            {
                m_TypeBuffs[buffKey] = Pools.GetList<long>();
            }

            if (m_TriggerBuffs == null)
            {
                m_TriggerBuffs = Pools.GetDict<int, List<long>>();
            }
            if (!m_TriggerBuffs.ContainsKey(triggerKey))
            {
                m_TriggerBuffs[triggerKey] = Pools.GetList<long>();
            }

            // The buff is registered in all four indexes under its instance id; an existing
            // m_BuffDatas entry with the same id is overwritten.
            buffData.AddSequence = ++m_AddSequence;
            m_BuffDatas[buffData.Id] = buffData;
            m_IdBuffs[buffData.Config.Id].Add(buffData.Id);
            m_TypeBuffs[buffKey].Add(buffData.Id);
            m_TriggerBuffs[triggerKey].Add(buffData.Id);


            // A positive StartDisable in the buff's Other data leaves it inactive on add, so no
            // effect is applied here.
            if (buffData.Other.QueryFix64("StartDisable") <= Fix64.zero)
            {
				buffData.ActiveBuff(true);
			}

            // Exclusive types go through RefreshBuff only when isInvoke is set, which InitBuff
            // relies on to defer them. Stacking buffs always apply now. The abnormal and control
            // counters rise only if the buff is still alive afterwards; an IsOnce buff applied
            // without delay has already been disposed.
            if (buffData.IsActive && !buffData.IsDisposed)
            {
                if (IsTopBuff(buffData.Config.BuffType))
                {
                    if (isInvoke)
                    {
                        RefreshBuff(buffData.Config.BuffType, buffData, true);
                    }
                }
                else
                {
                    InvokeOnceBuff(buffData, true);
                    if (!buffData.IsDisposed)
                    {
                        if (buffData.Abnormal)
                        {
                            m_InAbnormalNum++;
                        }
                        if (buffData.IsAllControl)
                        {
                            m_ControlNum++;
                        }
                    }
                }
            }

            // With IsBindFrom set, the buff is disposed when its source unit dies.
            if (!buffData.IsDisposed && buffData.Other.QueryBoolean("IsBindFrom", false))
            {
                buffData.FromUnit.OnDead += buffData.Dispose;
            }
        }

        /// <summary>
        /// Returns true when the control is blocked, in which case buffData, if any, has been
        /// disposed. buffData may be null for control that isn't a buff; then every control flag
        /// defaults to true and fromId identifies the source. Checks run in order: castle immunity,
        /// boss rules, MoveResistControl, resist markers, then ResistControl charges.
        /// </summary>
        public bool GetControl(BuffData buffData, BuffType buffType, long fromId = 0)
        {
            bool isAllControl = true;
            bool isControl = true;
            bool isLimitControl = true;
            if (buffData != null)
            {
                isAllControl = buffData.IsAllControl;
                isControl = buffData.IsControl;
                isLimitControl = buffData.IsLimitControl;
            }

            // Castle units refuse all-control, except a Guard facing an UnlimitedControl buff or
            // an Armor facing a buff flagged ContainArmor. Buffless control is always refused
            // here.
            if (m_Unit.UnitData.IsCastleUnit || m_Unit.IsCastle)
			{
				if (isAllControl)
				{
                    bool isBlocked = true;
					if (buffData != null)
                    {
						if (m_Unit.UnitData.IsGuard)
						{
							if (buffData.UnlimitedControl)
							{
                                isBlocked = false;
                            }
						}
						else if (m_Unit.UnitData.IsArmor)
						{
							isBlocked = !buffData.Other.QueryBoolean("ContainArmor");
						}
					}
                    if (isBlocked)
                    {
                        if (buffData != null)
                        {
                            buffData.Dispose();
                        }
                        return true;
                    }
				}
			}

            // Unless the buff sets LimitBoss, a boss refuses limit-control outright and takes
            // all-control at half duration (3 becomes 1.5), continuing to the checks below.
            // Limit-control is tested first, so a buff with both flags is refused.
            if (m_Unit.IsBoss)
			{
                bool limitBoss = buffData?.Other.QueryBoolean("LimitBoss") ?? false;
				if (!limitBoss)
				{
					if (isLimitControl)
					{
                        if (buffData != null)
                        {
                            buffData.LastTime = Fix64.zero;
                            buffData.ActiveBuff(false);
                            buffData.Dispose();
                        }
						return true;
					}
					else if (isAllControl)
					{
                        if (buffData != null)
                        {
                            buffData.LastTime /= 2;
                        }
                    }
				}
			}

			// While the unit is running with MoveResistControl active, any control except Dread is
			// refused.
			if (isControl && buffType != BuffType.Dread && m_Unit.UnitState == UnitState.Run && ExistBuff(BuffType.MoveResistControl))
			{
                if (buffData != null)
                {
                    buffData.LastTime = Fix64.zero;
                    buffData.ActiveBuff(false);
                    buffData.Dispose();
                }
				return true;
			}

			// The source's hero status decides whether hero-only markers apply; a buffless call
			// looks the source up by fromId.
			if (isControl)
			{
                SubUnit fromUnit = buffData?.FromUnit;
				if (fromUnit == null && fromId > 0)
				{
					fromUnit = BattleField.GetUnit(fromId);
				}
                if (TryResistControlByMarker(buffData, fromUnit?.UnitData?.IsHero == true))
                {
                    return true;
                }
			}

            // ResistControl charges come from the unit's buff value, not from the buff. Values of
            // 9999 and above are unlimited; below that, each block costs one, so 3 leaves 2. At 1
            // the block still happens, and the type is removed as the value reaches 0. A
            // non-positive value removes the type and lets the control through.
            if (isControl && ExistBuff(BuffType.ResistControl))
            {
                int key = (int)BuffType.ResistControl;
                int value = m_Unit.UnitData.GetBuffValue(key).int_value;
                var hasCharges = value > 0;
                if (hasCharges)
                {
                    var isLimited = value < 9999;
                    if (isLimited)
                    {
                        value -= 1;
                    }
                    BattleField.MsgManager.Publish<long, int>("RefreshResistControl", m_Unit.Id, value);
                    m_Unit.BattleUnitData.UpdateBuff(key, value, true);
                    if (GlobalConstant.PrintBattleLog)
                    {
                        string appendStr = isLimited ? $", 剩余次数： {value}" : string.Empty;
						m_Unit.BattleField.BattleInfo.AddLog($"[{SingleComponent<UnitHelper>.Instance.GetUnitFullName(m_Unit.UnitId)}]抵挡控制 {buffData?.Config.BuffType.ToString() ?? "击退"}{appendStr}", m_Unit.IsEnemy);
					}
					buffData?.Dispose();
				}
				if (value <= 0)
				{
					RemoveBuffByType(BuffType.ResistControl);
				}
				if (hasCharges)
				{
					return true;
				}
			}
			return false;
        }

        /// <summary>
        /// Looks for an active marker buff flagged ControlResist, skipping hero-only markers when
        /// the source isn't a hero. A persistent marker beats one-time markers, and among equals
        /// the earliest added (lowest AddSequence) wins. If there is no persistent marker but there
        /// is a persistent ResistControl value, it returns false so GetControl's ResistControl
        /// branch takes the block instead of a one-time marker.
        /// </summary>
        private bool TryResistControlByMarker(BuffData controlBuff, bool isHeroSource)
        {
            if (m_BuffDatas == null)
            {
                return false;
            }

            BuffData markerToUse = null;
            BuffData oneTimeMarker = null;
            foreach (BuffData marker in m_BuffDatas.Values)
            {
                if (marker == null || marker.IsDisposed || !marker.IsActive || !marker.Other.QueryBoolean("ControlResist"))
                {
                    continue;
                }
                bool fromHero = marker.Other.QueryBoolean("ControlResistFromHero");
                if (fromHero && !isHeroSource)
                {
                    continue;
                }
                int count = HeroControlResistOnceContract.NormalizeCount(marker.Value.int_value);
                if (HeroControlResistOnceContract.IsPersistent(count))
                {
                    if (markerToUse == null || marker.AddSequence < markerToUse.AddSequence)
                    {
                        markerToUse = marker;
                    }
                }
                else if (oneTimeMarker == null || marker.AddSequence < oneTimeMarker.AddSequence)
                {
                    oneTimeMarker = marker;
                }
            }
            if (markerToUse == null && ExistBuff(BuffType.ResistControl) && HeroControlResistOnceContract.IsPersistent(m_Unit.UnitData.GetBuffValue((int)BuffType.ResistControl).int_value))
            {
                return false;
            }
            markerToUse = markerToUse ?? oneTimeMarker;
            if (markerToUse == null)
            {
                return false;
            }

            // HeroControlResistOnceContract.Evaluate decides from the remaining count whether the
            // marker is consumed, decremented to RemainingCount, or left as it is.
            int remaining = HeroControlResistOnceContract.NormalizeCount(markerToUse.Value.int_value);
            HeroControlResistOnceDecision decision = HeroControlResistOnceContract.Evaluate(true, true, remaining);
            // The id is saved before a possible Dispose so the log and the HeroControlResisted
            // message can still name the marker.
            long markerId = markerToUse.Id;
            // With ControlResistAddChild set, the marker's son buff is handed to
            // BuffHelper.AddBuff with this unit and the marker's FromUnit, before the marker may
            // be disposed.
            if (markerToUse.Other.QueryBoolean("ControlResistAddChild") && markerToUse.SonBuffData != null)
            {
                SingleComponent<BuffHelper>.Instance.AddBuff(markerToUse.SonBuffData, m_Unit, markerToUse.FromUnit);
            }
            if (decision.ConsumeMarker)
            {
                markerToUse.Dispose();
            }
            else if (decision.DecrementMarker)
            {
                markerToUse.Value = (Fix64)decision.RemainingCount;
            }
            if (GlobalConstant.PrintBattleLog)
            {
                string appendStr = decision.ConsumeMarker ? ", 标记已用完" : (decision.DecrementMarker ? $", 剩余次数： {decision.RemainingCount}" : string.Empty);
                m_Unit.BattleField.BattleInfo.AddLog($"[{SingleComponent<UnitHelper>.Instance.GetUnitFullName(m_Unit.UnitId)}]控制抵抗标记[{markerId}]抵挡控制 {controlBuff?.Config.BuffType.ToString() ?? "击退"}{appendStr}", m_Unit.IsEnemy);
            }
            controlBuff?.Dispose();
            // The message carries the marker id truncated to int.
            BattleField.MsgManager.Publish<long, int>("HeroControlResisted", m_Unit.Id, (int)markerId);
            return true;
        }
        
        /// <summary>
        /// Called when a buff's active state changes. Exclusive types refresh only on activation.
        /// On deactivation, a stacking buff only calls AddCounter(0, false) and doesn't go through
        /// InvokeOnceBuff.
        /// </summary>
        public void InvokeBuff(BuffData buffData, bool isActive)
        {
			if (IsTopBuff(buffData.Config.BuffType))
			{
				if (isActive)
				{
					RefreshBuff(buffData.Config.BuffType, buffData, true);
				}
			}
			else
			{
				if (isActive)
				{
					InvokeOnceBuff(buffData, true);
				}
				else
				{
					buffData.AddCounter(0, false);
				}
			}
		}

        /// <summary>
        /// Ids below 99999 are read as BuffType values and remove every buff of that type; larger
        /// ids are instance ids. For an instance, only the config-id index is cleared here before
        /// Dispose. Returns false when nothing matched.
        /// </summary>
        public bool RemoveBuff(long id)
        {
            if (id < 99999)
            {
                return RemoveBuffByType((BuffType)(int)id);
            }
			if (m_BuffDatas != null && m_BuffDatas.ContainsKey(id))
			{
                if (m_IdBuffs != null && m_IdBuffs.ContainsKey(m_BuffDatas[id].Config.Id))
                {
                    RemoveKey(m_IdBuffs, m_BuffDatas[id].Config.Id, id);
                }
                m_BuffDatas[id].Dispose();
                return true;
			}
            return false;
        }

        /// <summary>
        /// Unregisters a buff and undoes its effect. With isDiscard false (the normal path), the
        /// buff leaves m_IdBuffs and m_BuffDatas first; while the component is clearing, it only
        /// loses its indexes and nothing is undone. With isDiscard true (ClearBuffs), effects are
        /// undone first and all indexes dropped at the end. A buff no longer registered, or
        /// replaced by another object with the same id, is ignored.
        /// </summary>
        public void RemoveBuffEx(BuffData buffData, bool isDiscard = false)
        {
            if (!IsRegisteredBuff(buffData))
            {
                return;
            }
            if (!isDiscard && m_InDispose)
            {
                RemoveBuffIndex(buffData);
                return;
            }
            if (!isDiscard)
            {
                RemoveKey(m_IdBuffs, buffData.Config.Id, buffData.Id);
                m_BuffDatas.Remove(buffData.Id);
            }

            if (m_TypeBuffs != null)
            {
                int key = (int)buffData.Config.BuffType;
                if (m_TypeBuffs.ContainsKey(key))
                {
                    // An exclusive buff leaves the type list before the refresh, so RefreshBuff
                    // picks the next winner from the remaining buffs and undoes this one if it was
                    // applied. IsOnce exclusive buffs skip the refresh.
                    if (IsTopBuff(buffData.Config.BuffType))
                    {
						RemoveKey(m_TypeBuffs, key, buffData.Id);
						if (!buffData.IsOnce)
                        {
                            RefreshBuff(buffData.Config.BuffType, buffData, false);
                        }
                    }
                    else
                    {
                        // Stacking buffs reverse the counters and the effect raised in
                        // AddBuffCore, then leave the type list.
                        if (buffData.Abnormal)
                        {
                            m_InAbnormalNum--;
                        }
                        if (buffData.IsAllControl)
                        {
                            m_ControlNum--;
                        }
                        InvokeOnceBuff(buffData, false);
                        RemoveKey(m_TypeBuffs, key, buffData.Id);
                    }
                }
            }

            if (m_TriggerBuffs != null)
            {
                int key = (int)buffData.TriggerType;
                RemoveKey(m_TriggerBuffs, key, buffData.Id);
            }

            if (isDiscard)
            {
                RemoveBuffIndex(buffData);
            }
        }

        /// <summary>
        /// Both the id and the object identity must match, since a later buff with the same id can
        /// replace an earlier one in m_BuffDatas.
        /// </summary>
        private bool IsRegisteredBuff(BuffData buffData)
        {
            return m_BuffDatas != null && m_BuffDatas.TryGetValue(buffData.Id, out BuffData registeredBuff) && ReferenceEquals(registeredBuff, buffData);
        }

        private void RemoveBuffIndex(BuffData buffData)
        {
            if (!IsRegisteredBuff(buffData))
            {
                return;
            }
            RemoveKey(m_IdBuffs, buffData.Config.Id, buffData.Id);
            m_BuffDatas.Remove(buffData.Id);

            RemoveKey(m_TypeBuffs, (int)buffData.Config.BuffType, buffData.Id);
            RemoveKey(m_TriggerBuffs, (int)buffData.TriggerType, buffData.Id);
        }

        /// <summary>
        /// Removes one id from a key's list. An emptied list goes back to the pool and its key is
        /// removed, so a list reference obtained earlier may be pooled once it empties.
        /// </summary>
        private void RemoveKey(Dictionary<int, List<long>> dict, int key, long value)
        {
            if (dict != null && dict.ContainsKey(key))
            {
                dict[key].Remove(value);
                if (dict[key].Count <= 0)
                {
                    Pools.Release(dict[key]);
                    dict.Remove(key);
                }
            }
        }

        /// <summary>
        /// The list is detached from m_IdBuffs before its buffs are disposed, so index updates made
        /// during disposal don't touch the list being walked; afterwards it is returned to the
        /// pool.
        /// </summary>
        public void RemoveBuffByRefId(int configId)
        {
            if (m_IdBuffs != null && m_IdBuffs.ContainsKey(configId))
            {
				List<long> list = m_IdBuffs[configId];
                m_IdBuffs.Remove(configId);
				for (int i = 0; i < list.Count; i++)
				{
					if (m_BuffDatas != null && m_BuffDatas.ContainsKey(list[i]))
                    {
						m_BuffDatas[list[i]].Dispose();
					}
				}
				Pools.Release(list);
			}
		}

        /// <summary>
        /// 移除某类Buff
        /// </summary>
        /// <param name="buffType"></param>
        public bool RemoveBuffByType(BuffType buffType)
        {
            if (m_TypeBuffs != null)
            {
                int key = (int)buffType;
                if (m_TypeBuffs.ContainsKey(key))
                {
                    int count = m_TypeBuffs[key].Count;
                    if (count > 0)
                    {
						// Walked backwards from a count taken beforehand; GetBuff returns null for
						// ids no longer registered, and those are skipped.
						for (int i = count - 1; i >= 0; i--)
                        {
                            BuffData buffData = GetBuff(m_TypeBuffs[key][i]);
                            if (buffData != null)
                            {
                                buffData.Dispose();
                            }
                        }
                        // Returns true whenever the type had ids listed, even if none of them was
                        // still registered.
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 某个Buff移除效果
        /// </summary>
        /// <param name="buffData"></param>
        public void RemoveBuffEffect(BuffData buffData)
        {
            // Undoes a buff's effect and counters without unregistering it. For exclusive types,
            // RefreshBuff runs with the buff still listed: if it was the applied one it is undone,
            // and if it still heads the list as an active buff it is applied again.
            if (m_TypeBuffs != null)
            {
                int key = (int)buffData.Config.BuffType;
                if (m_TypeBuffs.ContainsKey(key))
                {
                    if (IsTopBuff(buffData.Config.BuffType))
                    {
						if (!buffData.IsOnce)
						{
							RefreshBuff(buffData.Config.BuffType, buffData, false);
						}
					}
					else
                    {
                        if (buffData.Abnormal)
                        {
                            m_InAbnormalNum--;
                        }
                        if (buffData.IsAllControl)
                        {
                            m_ControlNum--;
                        }
                        InvokeOnceBuff(buffData, false);
                    }
                }
            }
        }
        /// <summary>
        /// 清空buff
        /// </summary>
        public void ClearBuffs()
        {
            // From here on, RemoveBuffEx and InvokeOnceBuffCore treat the unit as being torn down.
            m_InDispose = true;
            if (m_BuffDatas != null)
            {
                // Keys are snapshotted because removing buffs edits m_BuffDatas.
                List<long> buffList = new List<long>(m_BuffDatas.Keys);
                foreach (long buffId in buffList)
                {
                    if (m_BuffDatas.ContainsKey(buffId))
                    {
                        BuffData buffData = m_BuffDatas[buffId];
                        if (!buffData.IsDisposed)
                        {
                            // While the component itself lives, KeepDead buffs stay; once it is
                            // disposed, every buff goes. Each one is discarded through
                            // RemoveBuffEx first, so its effect is undone while it is still
                            // registered, and then disposed.
                            if (IsDisposed || !buffData.KeepDead)
                            {
								RemoveBuffEx(buffData, true);
								buffData.Dispose();
							}
						}
					}
                }
            }
			// Pooled indexes are released only when the component is disposed. A clear on a live
			// component keeps them for the KeepDead buffs and for later adds.
			if (!IsDisposed)
			{
				return;
			}
            Pools.Release(m_BuffDatas);
            m_BuffDatas = null;

            if (m_IdBuffs != null)
			{
				foreach (List<long> list in m_IdBuffs.Values)
				{
					Pools.Release(list);
				}
				Pools.Release(m_IdBuffs);
				m_IdBuffs = null;
			}

			if (m_TypeBuffs != null)
            {
                foreach (List<long> list in m_TypeBuffs.Values)
                {
                    Pools.Release(list);
                }
                Pools.Release(m_TypeBuffs);
                m_TypeBuffs = null;
            }

            if (m_TypeUseBuffs != null)
            {
                Pools.Release(m_TypeUseBuffs);
                m_TypeUseBuffs = null;
            }

			if (m_TriggerBuffs != null)
			{
				foreach (List<long> list in m_TriggerBuffs.Values)
				{
					Pools.Release(list);
				}
				Pools.Release(m_TriggerBuffs);
				m_TriggerBuffs = null;
			}

			if (m_CheckBuff != null)
			{
				Pools.Release(m_CheckBuff);
				m_CheckBuff = null;
			}
		}

        /// <summary>
        /// Looks up an instance id; registered buffs count whether or not they are active.
        /// </summary>
        public bool ExistBuff(long instId)
        {
            return m_BuffDatas != null && m_BuffDatas.ContainsKey(instId);
        }

        public bool ExistBuffByRefId(int buffId)
        {
            return m_IdBuffs != null && m_IdBuffs.ContainsKey(buffId) && m_IdBuffs[buffId].Count > 0;
        }

        /// <summary>
        /// 是否存在这类buff
        /// </summary>
        /// <param name="buffType"></param>
        /// <returns></returns>
        public bool ExistBuff(BuffType buffType)
        {
            // True only if the first listed buff of the type is active; for exclusive types that
            // is the sorted winner.
            return GetBuff(buffType) != null;
        }

        /// <summary>
        /// True if any id in the set matches per ExistBuffEx; the callback returns true on the
        /// first hit. A null set gives false.
        /// </summary>
        public bool ExistBuff(HashSet<int> hashSet)
        {
            if (hashSet == null)
            {
                return false;
            }
            bool result = false;
            DictionaryExtend.Foreach(hashSet, (id) =>
            {
                if (ExistBuffEx(id))
                {
                    result = true;
                    return true;
                }
                return false;
            });
            return result;
        }

        /// <summary>
        /// Ids up to 99999 are BuffType values, except 9001, which checks the GanDianList set from
        /// BattleValueComponent; larger ids are instance ids.
        /// </summary>
        public bool ExistBuffEx(int id)
        {
            bool result = false;
            if (id <= 99999)
            {
                if (id == 9001)
                {
                    result = ExistBuff(SingleComponent<BattleValueComponent>.Instance.GanDianList);
                }
                else
                {
                    result = ExistBuff((BuffType)id);
                }
            }
            else
            {
                result = ExistBuff((long)id);
            }
            return result;
        }

        /// <summary>
        /// Returns the live index list rather than a copy, or null when it is empty. Callers that
        /// remove buffs while iterating it must walk it backwards.
        /// </summary>
        public List<long> GetBuffList(BuffType buffType)
        {
            int key = (int)buffType;
            if (m_TypeBuffs != null && m_TypeBuffs.ContainsKey(key))
            {
				if (m_TypeBuffs[key].Count > 0)
				{
					return m_TypeBuffs[key];
				}
			}
            return null;
        }

        /// <summary>
        /// 获取某类buff
        /// </summary>
        /// <param name="buffType"></param>
        /// <returns></returns>
        public BuffData GetBuff(BuffType buffType)
        {
            // Only the head of the list is examined, so an inactive head makes the whole type
            // count as absent.
            int key = (int)buffType;
            if (m_TypeBuffs != null && m_TypeBuffs.ContainsKey(key))
            {
                if (m_TypeBuffs[key].Count > 0)
                {
					BuffData buffData = GetBuff(m_TypeBuffs[key][0]);
					if (buffData != null && buffData.IsActive)
					{
						return buffData;
					}					
				}
            }
            return null;
        }

        public BuffData GetBuff(long buffId)
        {
            if (m_BuffDatas != null && m_BuffDatas.ContainsKey(buffId))
            {
                return m_BuffDatas[buffId];
            }
            return null;
        }

        /// <summary>
        /// Sums Value / 100 over the type's buffs that have a non-negative LastIntValue and records
        /// a use on each; values 20 and 30 give 0.5. With isExist set, the first such buff records
        /// its use and 1 is returned.
        /// </summary>
        public Fix64 UseBuff(BuffType buffType, bool isExist = false)
        {
            Fix64 value = Fix64.zero;
            List<long> list = GetBuffList(buffType);
            if (list != null)
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    BuffData buff = GetBuff(list[i]);
                    if (buff != null && !buff.IsDisposed && buff.LastIntValue >= 0)
                    {
                        value += (buff.Value / Fix64.hundred);
                        buff.AddUseCount();
                        if (isExist)
                        {
                            value = Fix64.one;
                            break;
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Takes count references from each active buff of the type and disposes those whose count
        /// reaches zero or below.
        /// </summary>
        public void CostBuffCount(BuffType buffType, int count = 1)
        {
            List<long> list = GetBuffList(buffType);
            if(list != null)
            {
                // Backwards, as a disposed buff leaves the list and an emptied list is pooled.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    BuffData buffData = GetBuff(list[i]);
                    if (buffData != null && buffData.IsActive)
                    {
                        buffData.RefCounter.Release(count);
                        if (buffData.RefCounter.RefCount <= 0)
                        {
                            buffData.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds up func's result over every active buff of the type; the result is 0 when there are
        /// none.
        /// </summary>
        public Fix64 GetBuffResult(BuffType buffType, Func<BuffData, Fix64> func)
        {
            Fix64 value = Fix64.zero;
            List<long> list = GetBuffList(buffType);
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    BuffData buff = GetBuff(list[i]);
                    if (buff != null && buff.IsActive)
                    {
                        value += func(buff);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Exposes the live map; it is null before the first add and after a disposing clear.
        /// </summary>
        public Dictionary<long, BuffData> GetAllBuff()
        {
            if (m_BuffDatas != null)
            {
                return m_BuffDatas;
            }
            return null;
        }

        /// <summary>
        /// Types numbered below 100 are exclusive, with one sorted winner applied at a time through
        /// RefreshBuff and InvokeBuff; the rest stack, each applied through InvokeOnceBuff.
        /// </summary>
        public bool IsTopBuff(BuffType buffType)
        {
            return (int)buffType < 100;
        }

        /// <summary>
        /// 发动技能触发Buff并执行Buff
        /// </summary>
        /// <param name="triggerType"></param>
        /// <param name="damage"></param>
        public void ReleaseBuff(MethodTriggerType triggerType, SubUnit targetUnit = null, int damage = 0, long damageType = 0)
        {
            ReleaseBuffCore(triggerType, targetUnit, damage, damageType);
        }

        /// <summary>
        /// Runs derived triggers first through BeforeReleaseBuff, then fires every buff indexed
        /// under this trigger.
        /// </summary>
        private void ReleaseBuffCore(MethodTriggerType triggerType, SubUnit targetUnit = null, int damage = 0, long damageType = 0)
        {
            BeforeReleaseBuff(triggerType, targetUnit, damage);

            int key = (int)triggerType;
            if (m_TriggerBuffs == null || !m_TriggerBuffs.ContainsKey(key))
            {
                return;
            }

            // Ids are copied to a pooled list because firing a buff can add or remove buffs and
            // change the live trigger list; ids gone by their turn resolve to null and are
            // skipped.
            List<long> list = m_TriggerBuffs[key];
            List<long> triggerList = Pools.GetList<long>();
            for (int i = 0; i < list.Count; i++)
            {
                triggerList.Add(list[i]);
            }

            int triggerLen = triggerList.Count;
            List<long> disposeList = null;
            for (int i = 0; i < triggerLen; i++)
            {
                long id = triggerList[i];
                BuffData buffData = GetBuff(id);
                if (buffData == null)
                {
                    continue;
                }

                // EnemyBuff buffs fire only when there is a target.
                if (buffData.Config.BuffType == BuffType.EnemyBuff && targetUnit == null)
                {
                    continue;
                }
                // Activity is read before firing, so only a buff that was already active has its
                // timer refreshed.
                bool isActive = buffData.IsActive;
                bool isTrigger = buffData.ReleaseBuff(triggerType, targetUnit, damage);
                if (isTrigger)
                {
                    bool isDispose = false;
                    if (IsTopBuff(buffData.Config.BuffType))
                    {
                        RefreshBuff(buffData.Config.BuffType, buffData, true);
                    }
                    else
                    {
                        // An IsOnce buff without duration is queued for removal rather than
                        // discarded inside InvokeOnceBuff, which gets autoDiscard false here.
                        if (buffData.IsOnce && buffData.LastTime <= 0)
                        {
                            isDispose = true;
                        }
                        InvokeOnceBuff(buffData, true, false, damageType); 
					}

					// With AutoDisposeCount n, the buff is removed once its reference count
					// reaches n.
					int disposeCount = buffData.Other.QueryInt("AutoDisposeCount");
                    if (isDispose || (disposeCount > 0 && buffData.RefCounter.RefCount >= disposeCount))
                    {
						if (disposeList == null)
						{
							disposeList = Pools.GetList<long>();
						}
						disposeList.Add(id);
					}
					if (isActive && !buffData.Other.QueryBoolean("NoRefreshTime"))
					{
						buffData.RefreshTask();
					}

					buffData.ReleaseBindBuff(triggerType, targetUnit);
				}
			}
            // Removals run after the loop so the snapshot walk isn't disturbed.
            if(disposeList != null)
            {
				for (int i = 0; i < disposeList.Count; i++)
				{
					RemoveBuff(disposeList[i]);
				}
				Pools.Release(disposeList);				
			}
			Pools.Release(triggerList);
		}

        /// <summary>
        /// Expands a trigger into related ones. An army unit with parent data forwards the trigger
        /// to its parent's component, and ChangeHp fires SummonerChgHp on each living summon of the
        /// main skill. Attack, AnyHited and Hited also fire variants chosen by the other unit's
        /// attack type, and Attack also fires by close or remote. Each variant goes through
        /// ReleaseBuff, so it is expanded in turn.
        /// </summary>
        private void BeforeReleaseBuff(MethodTriggerType triggerType, SubUnit targetUnit = null, int damage = 0)
        {
            if (m_Unit.UnitData.ParentData != null && m_Unit.UnitData.IsArmy)
            {
                SubUnit parentUnit = BattleField.GetUnit(m_Unit.UnitData.ParentData.Id, true);
                // The parent receives only the trigger and the target, not the damage value.
                parentUnit.BuffComponent.ReleaseBuff(triggerType, targetUnit);
            }
			if (triggerType == MethodTriggerType.ChangeHp && m_Unit.SkillComponent != null && m_Unit.SkillComponent.ExistSummon)
			{
				LongArray summonIds = m_Unit.SkillComponent.MainSkill.SummonUnit;
				if (summonIds != null)
				{
					for (int i = 0; i < summonIds.Length; i++)
					{
						SubUnit subUnit = BattleField.GetUnit(summonIds[i], true);
						if (subUnit != null && !subUnit.IsDie)
						{
							var buffComponent = subUnit.BuffComponent;
							if (buffComponent != null)
							{
								buffComponent.ReleaseBuff(MethodTriggerType.SummonerChgHp);
							}
						}
					}
				} 
			}
            if (triggerType == MethodTriggerType.Attack)
            {
                if (targetUnit != null)
                {
                    if (targetUnit.UnitData.AtkType == AtkType.Physics)
                    {
                        ReleaseBuff(MethodTriggerType.AtkPhysics, targetUnit, damage);
                    }
                    else if (targetUnit.UnitData.AtkType == AtkType.Magic)
                    {
                        ReleaseBuff(MethodTriggerType.AtkMagic, targetUnit, damage);
                    }

                    if (targetUnit.UnitData.IsClose)
                    {
                        ReleaseBuff(MethodTriggerType.AtkClose, targetUnit, damage);
                    }
                    else
                    {
                        ReleaseBuff(MethodTriggerType.AtkRemote, targetUnit, damage);
                    }
                }
            }
            else if (triggerType == MethodTriggerType.AnyHited)
            {
                if (targetUnit != null)
                {
                    if (targetUnit.UnitData.AtkType == AtkType.Physics)
                    {
                        ReleaseBuff(MethodTriggerType.AnyHitedPhysics, targetUnit, damage);
                    }
                    else if (targetUnit.UnitData.AtkType == AtkType.Magic)
                    {
                        ReleaseBuff(MethodTriggerType.AnyHitedMagic, targetUnit, damage);
                    }
                }
            }
            else if (triggerType == MethodTriggerType.Hited)
            {
                if (targetUnit != null)
                {
                    if (targetUnit.UnitData.AtkType == AtkType.Physics)
                    {
                        ReleaseBuff(MethodTriggerType.HitedPhysics, targetUnit, damage);
                    }
                    else if (targetUnit.UnitData.AtkType == AtkType.Magic)
                    {
                        ReleaseBuff(MethodTriggerType.HitedMagic, targetUnit, damage);
                    }
                }
            }
        }

        /// <summary>
        /// Packs a buff into one 64-bit sort key, from the low bits up: Area×10 in bits 0–4,
        /// LastTime×10 in 5–12, Value×100 in 13–42 (reversed when IsReverse), DamagePercent×100 in
        /// 43–52, Prob×10 in 53–62 with a zero Prob scored as 1000, and IsActive in bit 63. Higher
        /// fields dominate, so active state decides first, then Prob, and so on. A missing buff
        /// scores 0.
        /// </summary>
        public ulong BuffScoreSort(long id)
        {
            ulong score = 0;
            BuffData buff = GetBuff(id);
            if (buff == null)
            {
                return score;
            }
            SortHelper.SetSortValueBits(ref score, 0, 5, (buff.Area * 10).int_value);
            SortHelper.SetSortValueBits(ref score, 5, 8, (buff.LastTime * 10).int_value);
            SortHelper.SetSortValueBits(ref score, 13, 30, (buff.Value * 100).int_value, buff.IsReverse);
            SortHelper.SetSortValueBits(ref score, 43, 10, (buff.DamagePercent * 100).int_value);
            SortHelper.SetSortValueBits(ref score, 53, 10, (buff.Prob > 0) ? (buff.Prob * 10).int_value : 1000);
            SortHelper.SetSortValueBits(ref score, 63, buff.IsActive);
            return score;
        }

        /// <summary>
        /// 刷新顶级buff
        /// </summary>
        /// <param name="buffType"></param>
        /// <param name="buffData"></param>
        /// <param name="isAdd"></param>
        public void RefreshBuff(BuffType buffType, BuffData buffData, bool isAdd)
        {
            RefreshBuffCore(buffType, buffData, isAdd);
        }

        /// <summary>
        /// Decides which buff of an exclusive type is applied. m_TypeUseBuffs remembers the applied
        /// id, and after sorting the head active buff is the winner. A non-winning add just
        /// returns, removing the applied buff undoes it, and a changed winner replaces the old one.
        /// For example, if A is applied and B is added and sorted ahead of A, A is undone and B
        /// applied; removing B later reapplies A.
        /// </summary>
        private void RefreshBuffCore(BuffType buffType, BuffData buffData, bool isAdd)
        {
            if (buffData == null)
            {
                return;
            }
            if (!IsTopBuff(buffType))
            {
                return;
            }
            int key = (int)buffType;
            if (isAdd)
            {
                // A reusable buff stores its reference count in LastIntValue before AddCounter(0,
                // false) may raise it, and InvokeBuff applies only the difference. A non-reusable
                // buff that is already applied needs nothing more.
                if (buffData.IsReuse)
                {
                    buffData.LastIntValue = buffData.RefCounter.RefCount;
                    buffData.AddCounter(0, false);
                }
                else
                {
                    if (m_TypeUseBuffs != null && m_TypeUseBuffs.ContainsKey(key) && m_TypeUseBuffs[key] == buffData.Id)
                    {
                        return;
                    }
                }
            }
            // If RemoveKey dropped an emptied type list, nothing is sorted and GetBuff finds no
            // winner.
            if (m_TypeBuffs.ContainsKey(key))
            {
                List<long> list = m_TypeBuffs[key];
                list.SortQ(BuffScoreSort, false);
            }
            // GetBuff returns the head only if it is active, so an inactive head means no winner
            // and a useBuffId of 0.
            BuffData winnerBuff = GetBuff(buffType);
            long useBuffId = winnerBuff?.Id ?? 0;
			if (m_TypeUseBuffs == null)
			{
				m_TypeUseBuffs = Pools.GetDict<int, long>();
			}
			if (!m_TypeUseBuffs.ContainsKey(key))
			{
				m_TypeUseBuffs[key] = 0;
			}
			// firstApplied: nothing of the type was applied and a buff is added. lastRemoved: the applied
			// buff is removed and no active buff of the type is left.
			bool firstApplied = (m_TypeUseBuffs[key] == 0) && isAdd;
            bool lastRemoved = !isAdd && (winnerBuff == null || !winnerBuff.IsActive) && m_TypeUseBuffs[key] == buffData.Id;
			// Only types below 50 touch the counters, and only on the first application or the
			// last removal of the type, so several buffs of one type count once.
			if ((int)buffData.Config.BuffType < 50)
            {
                if (firstApplied)
                {
                    if ((int)buffData.Config.BuffType < 200)
                    {
						m_InAbnormalNum++;
					}
                    if (buffData.IsAllControl)
                    {
						m_ControlNum++;
					}
                }
                else if (lastRemoved)
                {
                    if ((int)buffData.Config.BuffType < 200)
                    {
						m_InAbnormalNum--;
					}
                    if (buffData.IsAllControl)
                    {
						m_ControlNum--;
					}
                }
            } 

            // On add, the applied reusable buff is invoked again for its extra stacks; any added
            // buff that isn't the winner stays listed but unapplied.
            if (isAdd)
            {
                if (m_TypeUseBuffs[key] == buffData.Id)
                {
                    if (buffData.IsReuse)
                    {
                        InvokeBuff(buffType, winnerBuff, true);
                    }
                    return;
                }
                else if (buffData.Id != useBuffId)
                {
                    return;
                }
            }
            else
            {
                // When the applied buff is removed, its effect is undone and the slot cleared, so
                // the winner, if any, is applied below.
                if (m_TypeUseBuffs[key] == buffData.Id)
                {
                    InvokeBuff(buffType, buffData, false);
                    m_TypeUseBuffs[key] = 0;
                }
            }          

            // The previously applied buff is undone when it is no longer the winner and is still
            // registered.
            if (m_TypeUseBuffs[key] > 0 && m_TypeUseBuffs[key] != useBuffId && m_BuffDatas.ContainsKey(m_TypeUseBuffs[key]))
            {
                BuffData useBuffData = m_BuffDatas[m_TypeUseBuffs[key]];
                InvokeBuff(buffType, useBuffData, false);
            }

            // The winner is applied with isFirst true, so InvokeBuff counts its stacks from zero.
            if (m_TypeUseBuffs[key] != useBuffId && winnerBuff != null && winnerBuff.IsActive)
            {
                m_TypeUseBuffs[key] = useBuffId;
                InvokeBuff(buffType, winnerBuff, true, true);
            }
        }

        /// <summary>
        /// 执行buff
        /// </summary>
        /// <param name="buffType"></param>
        /// <param name="buffData"></param>
        /// <param name="isAdd"></param>
        public void InvokeBuff(BuffType buffType, BuffData buffData, bool isAdd, bool isFirst = false)
        {
            // Nothing is applied or undone once the battle is over.
            if (m_Unit.BattleField.IsOver)
            {
                return;
            }
            int key = (int)buffType;
            bool existBuff = buffData != null && isAdd;
            if (!buffData.IsCustomMagic)
            {
                ShowEffect(existBuff, buffData, isAdd ? 0 : 10);
            }

			// oldCount is 0 for a first application, so all stacks count; otherwise it is the
			// LastIntValue stored by RefreshBuffCore, so a reusable buff applies only its new
			// stacks.
			int oldCount = (isAdd & isFirst) ? 0 : buffData.LastIntValue;
            if (buffData.Config.Icon > 0)
            {
                if (m_Unit != null && m_Unit.UnitData != null)
                {
                    BattleField.MsgManager.Publish<long, long, bool>("RefreshBattleBuff", buffData.Id, m_Unit.Id, isAdd);
                }
            }
            Fix64 delay = buffData.DelayTime;
            // Only applying waits for DelayTime; undoing happens at once.
            if (!isAdd || delay <= 0)
            {
                DoAction();
            }
            else
            {
                m_Unit.BattleField.FrameTimer.Delay(delay.MicroSec(), DoAction);
            }

            void DoAction()
            {
                if (m_Unit.IsDie || buffData == null)
                {
                    return;
                }
                Fix64 value = buffData.Value;
                int count = 1;
                // For reusable buffs, the value is scaled by the stack count and made positive.
                // For example, Value 15 with RefCount 3 and oldCount 2 gives count 1 and value 15.
                // The sign of the change then comes only from existBuff.
                if (buffData.IsReuse)
                {
                    if (isAdd)
                    {
                        count = buffData.RefCounter.RefCount - oldCount;
                    }
                    else
                    {
                        count = buffData.GetOnceCount(isAdd);
                    }
                    value *= count;
                    if (value < 0)
                    {
                        value = -value;
                    }
                }
                if (value != Fix64.zero)
                {
                    switch (buffType)
                    {
                        case BuffType.Slow:
                            // Slow adds the source's ReSlow value times 100, then becomes a speed
                            // change of -(value / 100). For example, Value 20 with ReSlow 0.1
                            // gives 30, so the change is -0.3.
                            if (buffData.FromUnit != null && buffData.FromUnit.UnitData != null)
                            {
                                Fix64 fromValue = buffData.FromUnit.UnitData.GetBuffValue((int)BuffType.ReSlow);
                                if(fromValue > 0)
                                {
                                    value += fromValue * 100;
                                }
                            }
                            m_Unit.MoveComponent?.RefreshBuffSpeed(-(value / Fix64.hundred), existBuff);
                            break;
                        case BuffType.SpeedUp:
                            m_Unit.MoveComponent?.RefreshBuffSpeed(value / Fix64.hundred, existBuff);
                            break;
                        default:
                            // Other types below 300 change the unit's buff value by value / 100,
                            // positive on apply and negative on undo.
                            if ((int)buffType < 300)
                            {
                                m_Unit.BattleUnitData.UpdateBuff(key, value / (Fix64.hundred * (existBuff ? 1 : -1)), false, buffData.IsReduce);
                            }
                            break;
                    }
                    if (GlobalConstant.PrintBattleLog && buffData.Unit != null)
                    {
                        var value1 = value / Fix64.hundred * (existBuff ? 1 : -1);
                        m_Unit.BattleField.BattleInfo.AddLog($"[{SingleComponent<UnitHelper>.Instance.GetUnitFullName(buffData.Unit.UnitId)}]Buff[{buffType}]变化{count} ~ Value: [{value1} | {m_Unit.UnitData.GetBuffValue(key)}]", m_Unit.IsEnemy);
                    }
                }
                else if (buffData.Value == Fix64.zero && buffData.LastTime == Fix64.zero)
                {
					if (GlobalConstant.PrintBattleLog && buffData.Unit != null)
					{
						m_Unit.BattleField.BattleInfo.AddLog($"[{SingleComponent<UnitHelper>.Instance.GetUnitFullName(buffData.Unit.UnitId)}]Buff[{buffType}] {(existBuff ? "添加" : "移除")}]", m_Unit.IsEnemy);
					}
				}
                else
                {
                    // This branch is reached when the computed value is zero but the buff's Value
                    // or LastTime isn't. Only Dread (escape from the source for LastTime) and
                    // OffField (BuffHelper) act here.
                    switch (buffType)
                    {
                        case BuffType.Dread:
                            m_Unit.MoveComponent?.PlayEscape((Fix64)buffData.LastTime.flt_value, buffData.FromUnit.Position, buffData.FromUnit.Id);
                            break;
                        case BuffType.OffField:
                            SingleComponent<BuffHelper>.Instance.Invoke(buffType, buffData, isAdd);
                            break;
                    }
					if (GlobalConstant.PrintBattleLog && buffData.Unit != null)
					{
						m_Unit.BattleField.BattleInfo.AddLog($"[{buffData.Unit.GetName()}]Buff[{buffType}] {(isAdd ? "添加" : "移除")}]", m_Unit.IsEnemy);
					}
				}
            }            
        }

        /// <summary>
        /// 执行一次效果的buff
        /// </summary>
        /// <param name="buffData"></param>
        public void InvokeOnceBuff(BuffData buffData, bool isAdd, bool autoDiscard = true, long damageType = 0)
        {
            InvokeOnceBuffCore(buffData, isAdd, autoDiscard, damageType);
        }

        /// <summary>
        /// Dispatches to BuffHelper.Invoke; a false result makes InvokeOnceBuffCore fall back to
        /// its own handling.
        /// </summary>
        private static bool InvokeBuffWithProfile(BuffData buffData, bool isAdd)
        {
            return SingleComponent<BuffHelper>.Instance.Invoke(buffData.Config.BuffType, buffData, isAdd);
        }

        /// <summary>
        /// Applies or undoes a stacking buff's effect. Exclusive types are ignored, as is any add
        /// during clearing unless the buff triggers on Dead or has IgnoreDead. On add, the stack
        /// count is the rise in the reference count from AddCounter(0, false), and nothing happens
        /// if AddCounter fails. On removal, GetOnceCount supplies the count.
        /// </summary>
        private void InvokeOnceBuffCore(BuffData buffData, bool isAdd, bool autoDiscard = true, long damageType = 0)
        {
            if (buffData == null || (m_InDispose && isAdd  && buffData.TriggerType != MethodTriggerType.Dead 
                && !buffData.Other.QueryBoolean("IgnoreDead") || IsTopBuff(buffData.Config.BuffType)))
            {
                return;
            }
            int oldCount = buffData.RefCounter.RefCount;
            if (isAdd)
            {
                if (!buffData.AddCounter(0, false))
                {
                    return;
                }
            }
            int count;
            if (isAdd)
            {
                count = buffData.RefCounter.RefCount - oldCount;
            }
            else
            {
				count = buffData.GetOnceCount(isAdd);
			}
            if (buffData.Config.Icon > 0)
            {
                if (m_Unit != null && m_Unit.UnitData != null)
                {
                    BattleField.MsgManager.Publish<long, long, bool>("RefreshBattleBuff", buffData.Id, m_Unit.Id, isAdd);
                }
            }
            if (!buffData.IsCustomMagic)
            {
                ShowEffect(isAdd, buffData);
            }
            Fix64 delay = buffData.DelayTime;
            if (!isAdd || delay <= 0)
            {
                DoAction();
            }
            else
            {
                m_Unit.BattleField.FrameTimer.Delay(delay.MicroSec(), DoAction);
            }

            void DoAction()
            {
                if (buffData.Config == null)
                {
                    return;
                }
                if (buffData.Config.BuffType != BuffType.OnceBuff)
                {
                    if (!InvokeBuffWithProfile(buffData, isAdd))
                    {
                        // For shields on add, Value × count is scaled by source Attack
                        // (IsAttackPercent, when Attr > 0 or DamagePercent < 0), by DamagePercent
                        // / 100, or as a percent of source or target Hp; with Attr > 0 and no
                        // IsAttackPercent it stays raw. For example, Value 10 with one stack and
                        // target Hp 2000 gives 200. IsCritDamagePercent multiplies by the source's
                        // CritDamage, and removal subtracts LastIntValue.
                        if (buffData.ShieldBuff)
                        {
                            if (buffData.Unit != null && !buffData.Unit.IsDie)
                            {
                                int shield = 0;
                                if (isAdd)
                                {
                                    if (buffData.Value > 0)
                                    {
                                        Fix64 value = buffData.Value * count;
                                        if (buffData.Config.Attr > 0 || buffData.DamagePercent < 0)
                                        {
                                            bool isAttackPercent = buffData.Other.QueryBoolean("IsAttackPercent");
                                            if (isAttackPercent)
                                            {
                                                value = value / Fix64.hundred * buffData.FromUnit.UnitData.Attack;
											}
                                        }
										else if (buffData.DamagePercent > 0)
										{
											Fix64 damagePercent = buffData.DamagePercent / 100f;
											value *= damagePercent;
										}
										else
										{
											bool isFromUnit = buffData.Other.QueryBoolean("IsFromUnit");
											if (isFromUnit)
											{
												value = value / 100f * buffData.FromUnit.UnitData.Hp;
											}
											else
											{
												value = value / 100f * buffData.Unit.UnitData.Hp;
											}
										}
										bool isCritDamagePercent = buffData.Other.QueryBoolean("IsCritDamagePercent");
                                        if (isCritDamagePercent && buffData.FromUnit.UnitData != null)
                                        {
                                            value *= buffData.FromUnit.UnitData.CritDamage;
                                        }
                                        shield = value.int_value;
                                    }
                                }
                                else
                                {
                                    shield = -buffData.LastIntValue;
                                }
                                SingleComponent<BuffHelper>.Instance.UpdateShield(buffData, isAdd, shield);
                            }
                        }
                        else if (buffData.MultiValue || buffData.MultiUpValue)
                        {
                            SingleComponent<BuffHelper>.Instance.MultiBuff(buffData, isAdd);
                        }
                        else if (buffData.IsCount)
                        {
                            SingleComponent<BuffHelper>.Instance.DoCount(buffData, isAdd, oldCount);
                        }
                        else if (buffData.IsUseCount)
                        {
                            SingleComponent<BuffHelper>.Instance.DoUseCount(buffData, isAdd);
                        }
                        else
                        {
							// In the generic case, Value, scaled by DamagePercent when ValueUB >
							// 0, goes to the AttrBuffType key or to the buff's own type, divided
							// by 100 unless IsValue. With OnlyOnce, adds beyond OnceCount stacks
							// contribute nothing: OnceCount 2 and oldCount 2 give count 0.
							Fix64 value = buffData.Value;
							if (buffData.Config.ValueUB > 0 && buffData.DamagePercent > 0)
							{
								value = buffData.DamagePercent * value;
							}
							int key = buffData.Other.QueryInt("AttrBuffType");
							if (key == 0)
							{
								key = (int)buffData.Config.BuffType;
							}
							if (!buffData.IsValue)
							{
								value /= Fix64.hundred;
							}							
							bool isOnlyOnce = buffData.Other.QueryBoolean("OnlyOnce");
							if (isOnlyOnce)
							{
                                count = isAdd ? (oldCount < buffData.OnceCount ? count : 0) : count;
							}
							m_Unit.BattleUnitData?.UpdateBuff(key, value * count, false, buffData.IsReduce);
						}
                    }

                    // CustomPublish goes out on every add unless CustomPublishOnce limits it to
                    // the first stack; SkillHit triggers and CustomPublishEvery make every add
                    // count as first.
                    if (isAdd)
                    {
						bool isFirst = oldCount == 0 || buffData.TriggerType == MethodTriggerType.SkillHit || buffData.Other.QueryBoolean("CustomPublishEvery");
						bool isOnce = buffData.Other.QueryBoolean("CustomPublishOnce");
						if (!isOnce || isFirst)
						{
							string publish = buffData.Other.QueryString("CustomPublish");
							NPPublishMsg.Publish(buffData.BattleField, publish, buffData.FromUnit, buffData.Unit, null, null, 0, 0, damageType, isFirst);
						}                        
                    }                    
                }
                if (GlobalConstant.PrintBattleLog && !buffData.IsHandleType && buffData.Unit != null && !buffData.Unit.IsDie && buffData.TriggerType != MethodTriggerType.ChangeHp 
					&& buffData.TriggerType != MethodTriggerType.Hited && buffData.TriggerType != MethodTriggerType.SummonerChgHp && buffData.TriggerType != MethodTriggerType.Shoot 
					&& buffData.PrintLog)
                {
                    int key = buffData.Other.QueryInt("AttrBuffType");
                    if (key == 0)
                    {
                        key = (int)buffData.Config.BuffType;
                    }
					Fix64 buffvalue = buffData.Value;
					if (!buffData.IsValue)
					{
						buffvalue /= Fix64.hundred;
					}
					if (buffData.Config.ValueUB > 0 && buffData.DamagePercent > 0)
					{
						buffvalue = buffData.DamagePercent * buffvalue;
					}
					Fix64 value1 = buffvalue * count;
					m_Unit.BattleField.BattleInfo.AddLog($"[{SingleComponent<UnitHelper>.Instance.GetUnitFullName(buffData.Unit.UnitData.UnitId)}]Buff[{buffData.Config.BuffType}]变化{count} ~ Value: [{value1.Format(4, false)}" +
                        $" | {m_Unit.UnitData.GetBuffValue(key).Format(4, false)}]   {buffData.Config.Id}: {buffData.RefCounter.RefCount}", m_Unit.IsEnemy, true);
                }
                // IsOnce buffs are disposed right after applying when autoDiscard is set;
                // otherwise FullRefCountDispose disposes the buff once its count reaches MaxCount.
                if (isAdd && autoDiscard && buffData.IsOnce)
                {
                    buffData.Dispose();
                }
                else if (isAdd && buffData.RefCounter != null && buffData.Other != null && buffData.RefCounter.RefCount >= buffData.MaxCount && buffData.Other.QueryBoolean("FullRefCountDispose"))
                {
                    buffData.Dispose();
                }
            }
        }

        /// <summary>
        /// Registers an area check for a buff id. x is the reference x coordinate and y the allowed
        /// distance used by OnBattleUpdateCore; z isn't read there. A second call for the same id
        /// replaces the entry.
        /// </summary>
        public void SetCheckAreaBuff(long id, Vector3 pos)
        {
            if (m_CheckBuff == null)
            {
                m_CheckBuff = Pools.GetDict<long, Vector3>();
            }
            m_CheckBuff[id] = pos;
        }

        public void RestoreHeroDrillEffects()
        {
        }

        public void ShowEffect(bool isAdd, BuffData buffData, long delay = 0)
        {
        }
    }
}
