/*
 * Makes a target flee for Time through its MoveComponent. The flee direction comes from the first
 * matching option: the caster's facing, the target's side, or away from the tree's "Position".
 */
using Fix;
using ETModel;
using NPBehave;
using System;

namespace ETHotfix
{
    /// <summary>
    /// 恐惧
    /// </summary>
    [Serializable]
    [NodeMenuLabel("4_效果/恐惧")]
    public class NPDread : NPImpactData
    {
        [CustomLabel("持续时间")]
        public float Time;
        [CustomLabel("释放者方向")]
        public bool IsReleaseBack;
        [CustomLabel("目标阵营方向")]
        public bool IsTargetCamp;
        [CustomLabel("是否释放者")]
        public bool IsSelf;

        protected override void OnInit()
        {
            IsSelfTarget = IsSelf;
        }

        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (UnAvailable) return false;
            if (target == null || target.IsDie || target.MoveComponent == null) return true;

            var tree = RuntimeTree;
            var pos = tree.DData.QueryFix3("Position");

            // IsReleaseBack takes precedence over IsTargetCamp and passes the caster's Forward as
            // the direction.
            if (IsReleaseBack)
            {
                target.MoveComponent.PlayEscape(Time, tree.SubUnit.Forward, tree.SubUnit.Id);
            }
            else if (IsTargetCamp)
            {
                // Gives 1 for a target with IsRight and -1 otherwise.
                target.MoveComponent.PlayEscape(Time, target.IsRight ? 1 : -1, tree.SubUnit.Id);
            }
            else
            {
                // In the default case a point is passed instead of a direction.
                target.MoveComponent.PlayEscape(Time, pos, tree.SubUnit.Id);
            }

            // All work above is synchronous.
            await ETTask.CompletedTask;
            return true;
        }
    }
}
