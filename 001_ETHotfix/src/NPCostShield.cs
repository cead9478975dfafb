/*
 * Removes a percentage of a target's remaining shield. When the skill's caster is a unit other
 * than the target, the removed amount is recorded as NoDefence damage from that caster.
 */
using ETModel;
using Fix;
using NPBehave;
using System;

namespace ETHotfix
{
    /// <summary>
    /// 扣除护盾
    /// </summary>
    [Serializable]
    [NodeMenuLabel("4_效果/扣除护盾")]
    public class NPCostShield : NPImpactData
    {
        [CustomLabel("是否释放者")]
        public bool IsSelf;
        [CustomLabel("扣除百分比%")]
        public float Percent;

        protected override void OnInit()
        {
            IsSelfTarget = IsSelf;
        }

        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (UnAvailable) return false;
            // A Percent of zero or less removes nothing and still reports success.
            if (Percent <= 0) return true;
            if (target == null || target.IsDie || target.UnitData?.Shield == null) return true;

            var curShields = target.UnitData.Shield.TotalRemainShield;
            if (curShields <= 0) return true;

            var data = battleField.SkillRelease.Get(releaseID);
            var skillData = data?.Query<SkillData>("SkillData");

            int removedShields;
            // At 100 or more, every shield is cleared, and the removed amount is the total read
            // before clearing.
            if (Percent >= 100f)
            {
                target.UnitData.Shield.ClearShields(target);
                removedShields = curShields;
            }
            else
            {
                // For example, Percent 25 becomes the fixed-point value 0.25, and the helper
                // returns the amount it actually removed.
                var percent = Fix64.New(Percent) / Fix64.hundred;
                removedShields = target.UnitData.Shield.DirectReduceShieldsByPercent(percent, target);
            }

            if (removedShields > 0)
            {
                // Removal with no caster, or caused by the target itself, records no damage.
                if (skillData?.Unit != null && skillData.Unit != target)
                {
                    target.DamageCount(skillData.Unit, removedShields, DmgType.NoDefence, skillData.GetSkillKind(), 
                        null, -1L, null, null);
                }
            }
            return true;
        }
    }
}
