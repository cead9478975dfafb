/*
 * Revives a batch of dead units in three passes over the target array, with waits between them.
 * Execute1 filters out units that cannot be revived and marks the rest InRelive. After LiveTime,
 * Execute2 re-initialises each unit at its computed position with its revive HP. After a further
 * 200 frame-timer units, Execute3 calls UnitFactory.Create for units that stayed alive. A target
 * that fails a pass has its id set to 0 in the array in place. The release data counters
 * "LandUnitIndex" and "AirUnitIndex" are advanced by GetLivePos and reset between passes.
 */
using ETModel;
using Fix;
using NPBehave;
using System;
using System.Collections.Generic;

namespace ETHotfix
{
    /// <summary>
    /// 群体复活
    /// </summary>
    [Serializable]
    [NodeMenuLabel("4_效果/群体复活")]
    public class NPGroupRelive : NPImpactData
    {
        [CustomLabel("复活时间")]
        public float LiveTime;
        /// <summary>
        /// How the three percentages combine is settled in GetLiveHp.
        /// </summary>
        [CustomLabel("复活血量比例：攻击")]
        public int LiveHpPercent;
        [CustomLabel("复活血量比例：最大血量")]
        public int MaxLiveHpPercent;
        [CustomLabel("复活血量比例：目标最大血量")]
        public int MaxTargetHpPercent;
        [CustomLabel("复活期间特效")]
        public string Effect = "";
        [CustomLabel("复活特效")]
        public string RebirthEffect = "";
        [CustomLabel("复活动画")]
        public string Anim;
        [CustomLabel("复活特效延迟播放")]
        public float EffectTime;
        /// <summary>
        /// When true, the unit revives at its own position instead of the tree's "Position"; Offset
        /// is added in both cases.
        /// </summary>
        [CustomLabel("死亡位置")]
        public bool IsDiePos;
        [SerializeReference, SharedValueReference("复活偏移")]
        public SharedFix3 Offset = new SharedFix3();
        /// <summary>
        /// Land units take entries in revive order. Air units start reading at the skill's
        /// SkillCount.
        /// </summary>
        [SerializeFieldList(EmptyLabel = "无", CustomLabel = "指定行数")]
        public IntList AssignRows = new IntList();
        [SerializeFieldList(EmptyLabel = "无", CustomLabel = "皮肤支持")]
        public StringList Skins = new StringList();
        /// <summary>
        /// When true, only TrialNoRelive and permanent CantRelive buffs still block the revive.
        /// </summary>
        [CustomLabel("无视限时禁止复活Buff")]
        public bool IgnoreCantReliveBuff;
        /// <summary>
        /// Read and cleared after each Execute1 call, and merged into one delegate that runs once
        /// after the second pass.
        /// </summary>
        [NonSerialized]
        private Action m_StartRelive;

        /// <summary>
        /// Returns true, and DoArray receives the whole target array.
        /// </summary>
        public override bool IsArray => true;

        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            var tree = OwnerRuntimeTree as ETRuntimeTree;
            // A missing tree, or a null or empty array, ends with success and no revive.
            if (tree == null || targets == null || targets.Length <= 0) return true;

            var releaseData = battleField.SkillRelease.Get(releaseID);

            var isCastle = tree.SubUnit?.TeamData?.IsCastle ?? false;
            var targetCount = targets.Length;
            Action startRelive = null;
            for (int i = 0; i < targetCount; i++)
            {
                // A null backing array stops the pass with an error log and a true result. The
                // same check appears in each loop, including the loops after the waits.
                if (targets.Array == null)
                {
                    NPBehave.Log.Error($"[{tree.SkillConfig?.Id ?? 0}]尝试使用释放的数组 ");
                    return true;
                }
                if (UnAvailable) return false;
                if (!Execute1(battleField, releaseID, battleField.GetUnit(targets[i])))
                {
                    targets[i] = 0;
                }
                startRelive += m_StartRelive;
                m_StartRelive = null;
            }

            // If the battle has ended or the node became unavailable during the wait, nothing
            // further is done.
            await battleField.FrameTimer.WaitAsync(FixHelper.MicroSec(LiveTime));
            if (!battleField.InBattle || UnAvailable) return false;
            // The first pass already advanced these counters, so they are reset for Execute2 to
            // assign rows from the first entries again.
            releaseData.SetInt("LandUnitIndex", 0);
            releaseData.SetInt("AirUnitIndex", 0);

            var reliveNum = 0;
            // Each unit's DieCount is recorded right after Execute2. Execute3 compares it to
            // detect a fresh death. For example, a recorded 3 that has become 4 after the wait
            // skips creation.
            var reliveDieCounts = new int[targetCount];
            for (int i = 0; i < targetCount; i++)
            {
                if (targets.Array == null)
                {
                    NPBehave.Log.Error($"[{RuntimeTree?.SkillConfig?.Id ?? 0}]尝试使用释放的数组 ");
                    return true;
                }
                if (UnAvailable) return false;
                var target = battleField.GetUnit(targets[i]);
                if (!Execute2(battleField, releaseID, target))
                {
                    targets[i] = 0;
                }
                else
                {
                    reliveDieCounts[i] = target.DieCount;
                    reliveNum++;
                }
            }

            // Runs after every unit has been re-initialised, not after each one.
            startRelive?.Invoke();

            // When no unit came back, the second wait and the third pass are skipped.
            if (reliveNum <= 0) return true;
            await battleField.FrameTimer.WaitAsync(200);
            if (!battleField.InBattle) return false;

            for (int i = 0; i < targetCount; i++)
            {
                if (targets.Array == null)
                {
                    NPBehave.Log.Error($"[{RuntimeTree?.SkillConfig?.Id ?? 0}]尝试使用释放的数组 ");
                    return true;
                }
                if (UnAvailable) return false;
                if (!Execute3(battleField, releaseID, battleField.GetUnit(targets[i]), reliveDieCounts[i]))
                {
                    targets[i] = 0;
                }
                reliveNum++;
            }
            return true;
        }

        /// <summary>
        /// Rejects units that are alive, lack UnitData, are already reviving, are flagged
        /// RemoveUnit, or are blocked by CantRelive or buffs. In Explore battles, only heroes or
        /// armour units qualify.
        /// </summary>
        public bool Execute1(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (target == null || !target.IsDie || target.UnitData == null || target.InRelive) return false;
            if (battleField.BattleType == BattleType.Explore && !target.RefData.IsHero && !target.IsArmor) return false;
            if (target.BattleData.QueryBoolean("RemoveUnit")) return false;
            if (target.UnitData.CantRelive) return false;
            var buffComponent = target.BuffComponent;
            if (buffComponent != null)
            {
                if (IgnoreCantReliveBuff)
                {
                    if (buffComponent.ExistBuff(BuffType.TrialNoRelive) || ExistForeverCantRelive(buffComponent)) return false;
                }
                else if (buffComponent.UnableRelive) return false;
            }

            var releaseData = battleField.SkillRelease.Get(releaseID);
            var skillData = releaseData.Query<SkillData>("SkillData");
            // A computed revive HP of zero or less rejects the unit.
            var reliveHp = GetLiveHp(skillData, target);
            if (reliveHp <= 0) return false;

            // The returned position is discarded, but the call still advances the row counter for
            // the unit's site.
            GetLivePos(releaseData, target);
            target.InRelive = true;
            return true;
        }

        /// <summary>
        /// Checks again after the wait, since a unit may have changed state. It then brings the
        /// unit back with its HP and records the heal.
        /// </summary>
        public bool Execute2(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (target == null || !target.IsDie) return false;
            if (target.UnitData == null)
            {
                NPBehave.Log.Error($"[{SingleComponent<UnitHelper>.Instance.GetUnitTopName(RuntimeTree.SubUnit.UnitId)}]尝试复活等待后，复活没有UnitData的单位[{SingleComponent<UnitHelper>.Instance.GetUnitTopName(target.UnitId)}]");
                return false;
            }

            var releaseData = battleField.SkillRelease.Get(releaseID);
            var skillData = releaseData.Query<SkillData>("SkillData");

            var releaseUnit = skillData.Unit;
            var skillKind = skillData.GetSkillKind();
            var reliveHp = GetLiveHp(skillData, target);
            if (reliveHp <= 0) return false;

            var livePos = GetLivePos(releaseData, target);
            // A unit flagged RemoveUnit at this point returns true without re-initialising. It
            // therefore still counts toward the revived total and gets a recorded DieCount.
            if (target.BattleData.QueryBoolean("RemoveUnit")) return true;

            battleField.MsgManager.Publish("UnitAliveState", target.Id, true);

            // A castle-bound unit takes its slot position from its castle component, replacing the
            // computed position.
            if (target.UnitData.IsCastleTarget)
            {
                var targetCastle = target.Castle?.Logic?.GetComponent<CastleComponent>();
                if (targetCastle != null)
                {
                    livePos = targetCastle.GetUnitPos(target.UnitData.Slot);
                }
            }
            // Init runs before the HP is set, and the HP change is then logged as Live damage from
            // the caster with the tag "Revive".
            target.Init(target.UnitData, livePos, true);
            target.BattleField.BattleUnit?.RefreshDieUnits();
            target.LifeComponent?.FixHp(reliveHp, true, false, false);
            target.DamageCount(releaseUnit, reliveHp, DmgType.Live, skillKind, null, releaseID, null, "Revive");

            return true;
        }

        /// <summary>
        /// Returns false only when the unit or its UnitData is missing.
        /// </summary>
        public bool Execute3(BaseBattleField battleField, long releaseID, SubUnit target, int reliveDieCount)
        {
            if (target?.UnitData == null) return false;
            // Creation happens only for a unit alive with an unchanged DieCount, meaning it has
            // not died again since Execute2.
            if (!target.IsDie && target.DieCount == reliveDieCount)
            {
                UnitFactory.Create(target, target.UnitType);
            }

            if (GlobalConstant.PrintBattleLog)
            {
                target.BattleField.BattleInfo.AddLog($"复活{SingleComponent<UnitHelper>.Instance.GetUnitFullName(target.UnitId)}用时{LiveTime}秒");
            }

            // A revived armour unit, alive since Execute2, widens the castle display by its body
            // width, and the battle limits are recalculated.
            if (target.IsArmor && !target.IsDie && target.DieCount == reliveDieCount)
            {
                var dis = target.Castle?.UnitData.DisplayCfg;
                if (dis != null)
                {
                    var width = target.RefData.BodyWidth;
                    dis.BodyWidth += width;
                    dis.ArmorWidth = width;
                    battleField.UpdateLimit();
                }
            }
            return true;
        }

        /// <summary>
        /// Treats an active, undisposed CantRelive buff with a LastTime of zero or less as a
        /// permanent block.
        /// </summary>
        private static bool ExistForeverCantRelive(UnitBuffComponent buffComponent)
        {
            var buffList = buffComponent.GetBuffList(BuffType.CantRelive);
            if (buffList == null) return false;
            for (int j = 0; j < buffList.Count; j++)
            {
                var buff = buffComponent.GetBuff(buffList[j]);
                if (buff != null && !buff.IsDisposed && buff.IsActive && buff.LastTime <= Fix64.zero)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// MaxTargetHpPercent wins when set. For example, 30 on a target with MaxHp 2000 gives 600.
        /// Otherwise the value starts at the caster's MaxHp, and MaxLiveHpPercent scales it, so 50
        /// on 1000 gives 500. A set LiveHpPercent replaces that result, so 20 on an attack of 300
        /// gives 60. With all three at 0, the result is the caster's full MaxHp.
        /// </summary>
        private int GetLiveHp(SkillData skillData, SubUnit target)
        {
            if (MaxTargetHpPercent > 0) return (target.MaxHp * (Fix64.New(MaxTargetHpPercent) / Fix64.hundred)).int_value;

            var hp = (Fix64)skillData.Unit.MaxHp;
            if (MaxLiveHpPercent > 0)
            {
                hp *= Fix64.New(MaxLiveHpPercent) / Fix64.hundred;
            }

            if (LiveHpPercent > 0)
            {
                var attack = skillData.Unit.UnitData.Attack;
                hp = attack * (Fix64.New(LiveHpPercent) / Fix64.hundred);
            }
            return hp.int_value;
        }

        /// <summary>
        /// Offset.x is multiplied by the skill's Forward, so an offset of (2,0,0) with Forward -1
        /// shifts x by -2. Only the y value is changed by AssignRows.
        /// </summary>
        private Fix3 GetLivePos(DData releaseData, SubUnit target)
        {
            var skillData = releaseData.Query<SkillData>("SkillData");
            var pos = RuntimeTree.DData.QueryFix3("Position");
            if (IsDiePos) pos = target.Position;
            var offset = Offset.Value;
            offset.x *= skillData.Forward;
            pos += offset;
            if (AssignRows.Count > 0)
            {
                var isLand = target.UnitData.Site != (int)UnitSite.Air;
                var row = 0;
                if (isLand)
                {
                    var index = releaseData.QueryInt("LandUnitIndex", 0);
                    if (AssignRows.Count > index) row = AssignRows[index];
                    releaseData.AddInt("LandUnitIndex", 1);
                }
                else
                {
                    // For example, SkillCount 2 with AirUnitIndex 0 reads AssignRows[2]. An index
                    // past the end leaves row at 0.
                    var index = skillData.SkillCount + releaseData.QueryInt("AirUnitIndex", 0);
                    if (AssignRows.Count > index) row = AssignRows[index];
                    releaseData.AddInt("AirUnitIndex", 1);
                }

                // The y value becomes the height of the chosen row from MapComponent, replacing
                // the offset y.
                pos.y = SingleComponent<MapComponent>.Instance.GetLoadY(row, isLand, skillData.BattleField);
            }

            return pos;
        }

        /// <summary>
        /// Only non-empty effects are listed, each followed by one skin-prefixed name per skin.
        /// </summary>
        public override List<string> GetAllModels()
        {
            var ret = new List<string>();
            if (!string.IsNullOrEmpty(Effect))
            {
                ret.Add(Effect);
                if (Skins != null && Skins.Count > 0)
                {
                    for (int i = 0; i < Skins.Count; i++)
                    {
                        ret.Add(Skins[i] + Effect);
                    }
                }
            }
            if (!string.IsNullOrEmpty(RebirthEffect))
            {
                ret.Add(RebirthEffect);
                if (Skins != null && Skins.Count > 0)
                {
                    for (int i = 0; i < Skins.Count; i++)
                    {
                        ret.Add(Skins[i] + RebirthEffect);
                    }
                }
            }
            return ret;
        }
        public override List<string> GetSkins()
        {
            // Returns Skins' own list object rather than a new list.
            return Skins.List;
        }
    }
}
