/*
 * Makes a chosen unit release one of its own skills as a behaviour-tree effect. Execute rolls the
 * chance and picks the unit that owns SkillId from CustomTarget. It may also pick a lock target
 * from CustomSkillTarget. It then releases through ReleaseTargetSkill or, when RetryOnCooldown is
 * set and the skill is not ready, hands a callback to WaitCooldownRetry. ReleaseTargetSkill turns
 * CustomSkillPos into a position: with no lock target it calls ReleaseSkill, and with one it
 * builds new release data and deploys. Missing units, skills or targets end the node with true.
 */
using ETModel;
using NPBehave;
using System;

namespace ETHotfix
{
    [System.Serializable]
    [NodeMenuLabel("4_效果/释放技能")]
    public class NPReleaseSkill : NPImpactData
    {
        [CustomLabel("技能ID")]
        public int SkillId;
        [CustomLabel("技能拥有单位")]
        [Popup(new int[] { 1, 2, 3, 4, 5 }, new string[] { "自己", "目标", "技能来源单位", "召唤者", "指定目标队伍中单位" })]
        public int CustomTarget = 2;
        [Conditional("GetIsSpecify")]
        [CustomLabel("指定目标ID")]
        public int SpecifyId;
        [CustomLabel("技能释放位置")]
        [Popup(new int[] { 0, 1, 4, 5, 2, 3, 6 }, new string[] { "默认位置", "自己位置", "自己头顶位置", "自己中心位置", "当前目标位置", "锁定目标位置", "技能释放位置" })]
        public int CustomSkillPos;
        [CustomLabel("技能锁定目标")]
        [Popup(new int[] { 0, 1, 2, 3, 4, 5 }, new string[] { "无", "自己", "目标", "技能来源单位", "召唤者", "召唤者目标" })]
        public int CustomSkillTarget;
        [CustomLabel("概率")]
        public float Prop = 0;
        [CustomLabel("拥有单位可死亡")]
        public bool ContainDead;
        [CustomLabel("是否释放者")]
        public bool IsSelf;
        [CustomLabel("冷却中则冷却到自动重试")]
        public bool RetryOnCooldown;

        /// <summary>
        /// The Conditional attribute on SpecifyId names this property, which is true only for
        /// CustomTarget 5, the one case that reads SpecifyId.
        /// </summary>
        public bool GetIsSpecify
        {
            get
            {
                return CustomTarget == 5;
            }
        }
        protected override void OnInit()
        {
            // Also true when both the owner and the lock target are the tree's own unit.
            IsSelfTarget = IsSelf || (CustomTarget == 1 && CustomSkillTarget == 1);
        }
        public async override ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            // A SkillId of 0 or less succeeds before the availability check.
            if (SkillId <= 0)
            {
                return true;
            }
            if (UnAvailable)
            {
                return false;
            }

            // The roll, 0 to 99 against Prop, applies only when Prop is strictly between 0 and
            // 100. Any other value always goes on.
            if (Prop > 0 && Prop < 100)
            {
                Fix64 propValue = Prop;
                // Example: Prop 30 goes on for rolls 0 to 29 and stops for 30 to 99.
                Fix64 randomValue = battleField.BattleInfo.FightRandom.Next(0, 100);
                if (randomValue >= propValue)
                {
                    return true;
                }
            }
            ETRuntimeTree runtimeTree = OwnerRuntimeTree as ETRuntimeTree;
            var releaseData = battleField.SkillRelease.Get(releaseID);
            SkillData skillData = releaseData.Query<SkillData>("SkillData");
            // Captured now and used for position 6, both here and in the retry callback.
            var position = releaseData.Query<Fix3>("Position");
            SubUnit skillUnit = target;
            switch (CustomTarget)
            {
                case 1:
                    {
                        skillUnit = runtimeTree.SubUnit;
                        break;
                    }
                case 3:
                    {
                        // The source unit id comes from the skill's release data, not from this
                        // release.
                        skillUnit = battleField.BattleUnit.Get(skillData.GetReleaseData(false).QueryLong("FromUnitId"));
                        break;
                    }
                case 4:
                    {
                        // Only a summoned target has a master; any other target gives null and
                        // ends the node.
                        skillUnit = target.IsSummon ? battleField.BattleUnit.Get(target.MasterID) : null;
                        break;
                    }
                case 5:
                    {
                        // Searches the target's team for SpecifyId.
                        skillUnit = target?.TeamData.GetSubUnitByUnitId(SpecifyId);
                        break;
                    }
            }
            // A dead owner is allowed only with ContainDead.
            if (skillUnit == null || (!ContainDead && skillUnit.IsDie) || skillUnit.SkillComponent == null)
            {
                return true;
            }
            // An owner without this skill id ends the node with success.
            var targetSkill = skillUnit.SkillComponent.GetSkillData(SkillId);
            if (targetSkill != null)
            {
                SubUnit skillTarget = null;
                if (CustomSkillTarget != 0)
                {
                    switch (CustomSkillTarget)
                    {
                        case 1:
                            {
                                skillTarget = runtimeTree.SubUnit;
                                break;
                            }
                        case 2:
                            {
                                skillTarget = target;
                                break;
                            }
                        case 3:
                            {
                                skillTarget = battleField.BattleUnit.Get(skillData.GetReleaseData(false).QueryLong("FromUnitId"));
                                break;
                            }
                        case 4:
                            {
                                skillTarget = target.IsSummon ? battleField.BattleUnit.Get(target.MasterID) : null;
                                break;
                            }
                        case 5:
                            {
                                // The enemy unit tied to the target's master, looked up through
                                // FightComponent.
                                skillTarget = target.IsSummon ? battleField.FightComponent.GetEnemyUnit(target.MasterID) : null;
                                break;
                            }
                    }
                    if (skillTarget == null)
                    {
                        return true;
                    }
                }
                // Without RetryOnCooldown the release goes ahead whatever the cooldown state.
                if (RetryOnCooldown && !targetSkill.IsCooldownReady)
                {
                    WaitCooldownRetry(battleField, skillUnit, targetSkill, runtimeTree.SubUnit, target, skillTarget, position);
                    // Succeeds at once; the release happens later in the callback and is not
                    // awaited.
                    return true;
                }
                ReleaseTargetSkill(battleField, targetSkill, CustomSkillPos, runtimeTree.SubUnit, target, skillTarget, position);
            }
            return true;
        }

        /// <summary>
        /// 释放目标技能到指定位置。
        /// </summary>
        private static void ReleaseTargetSkill(BaseBattleField battleField, SkillData targetSkill, int customSkillPos, SubUnit owner, SubUnit target, SubUnit skillTarget, Fix3 position)
        {
            // Any position value with no case below keeps DefaultFix3.
            Fix3 fixPos = GlobalConstant.DefaultFix3;
            if (skillTarget == null)
            {
                // With no lock target, 0 calls ReleaseSkill with no position.
                if (customSkillPos == 0)
                {
                    targetSkill.ReleaseSkill();
                }
                else
                {
                    switch (customSkillPos)
                    {
                        case 1:
                            fixPos = owner.Position;
                            break;
                        case 4:
                            fixPos = owner.HeadPos;
                            break;
                        case 5:
                            fixPos = owner.CenterPos;
                            break;
                        case 2:
                            fixPos = target.Position;
                            break;
                        case 6:
                            fixPos = position;
                            break;
                    }
                    targetSkill.ReleaseSkill(fixPos);
                }
            }
            else
            {
                switch (customSkillPos)
                {
                    case 1:
                        fixPos = owner.Position;
                        break;
                    case 4:
                        fixPos = owner.HeadPos;
                        break;
                    case 5:
                        fixPos = owner.CenterPos;
                        break;
                    case 2:
                        fixPos = target.Position;
                        break;
                    case 3:
                        fixPos = skillTarget.Position;
                        break;
                    case 6:
                        fixPos = position;
                        break;
                    default:
                        // With a lock target, values without a case, including 0, use the skill's
                        // own GetPosition.
                        fixPos = targetSkill.GetPosition();
                        break;
                }
                // The new id fills both id arguments, and the lock target and position go into the
                // new data before DeploySkill.
                long releaseId = battleField.IDGenerater.Get();
                DData data = targetSkill.Deployer.CreateReleaseData(releaseId, releaseId, skillTarget);
                data.Set("Position", fixPos);
                targetSkill.Deployer.DeploySkill(releaseId, true);
            }
        }

        /// <summary>
        /// 冷却中则注册冷却完成回调，回调时重新检查条件后释放目标技能。
        /// 回调时各参考对象可能已失效（如目标死亡），这里只保留存活且技能未销毁的对象，条件不满足时直接放弃。
        /// </summary>
        private void WaitCooldownRetry(BaseBattleField battleField, SubUnit skillUnit, SkillData targetSkill, SubUnit owner, SubUnit target, SubUnit skillTarget, Fix3 position)
        {
            // Ids and settings are copied at registration, and units are looked up again by id in
            // the callback; an id of 0 means none.
            long unitId = skillUnit.Id;
            long ownerId = owner?.Id ?? 0;
            long targetId = target?.Id ?? 0;
            long skillTargetId = skillTarget?.Id ?? 0;
            int skillId = SkillId;
            int customSkillPos = CustomSkillPos;
            bool containDead = ContainDead;
            targetSkill.WaitCooldownReady(() =>
            {
                if (battleField == null || battleField.IsOver)
                {
                    return;
                }
                var u = battleField.GetUnit(unitId);
                // The same owner checks as Execute, applied to the unit found again.
                if (u == null || (!containDead && u.IsDie) || u.SkillComponent == null)
                {
                    return;
                }
                var ts = u.SkillComponent.GetSkillData(skillId);
                if (ts == null || ts.IsDisposed)
                {
                    return;
                }
                SubUnit o = ownerId > 0 ? battleField.GetUnit(ownerId) : null;
                SubUnit t = targetId > 0 ? battleField.GetUnit(targetId) : null;
                SubUnit st = null;
                // A lock target that existed at registration must still be found. Otherwise
                // ReleaseTargetSkill would take the no-lock path.
                if (skillTargetId > 0)
                {
                    st = battleField.GetUnit(skillTargetId);
                    if (st == null)
                    {
                        return;
                    }
                }

                // Positions 1, 4 and 5 read the owner and 2 reads the target, so a missing unit
                // drops the release only for those values.
                if (o == null)
                {
                    switch (customSkillPos)
                    {
                        case 1:
                        case 4:
                        case 5:
                        {
                            return;
                        }
                    }
                }
                if (t == null)
                {
                    switch (customSkillPos)
                    {
                        case 2:
                        {
                            return;
                        }
                    }
                }
                // Uses the release position captured when the retry was registered.
                ReleaseTargetSkill(battleField, ts, customSkillPos, o, t, st, position);
            });
        }
    }
}
