/*
 * Knocks a target back by Distance through its MoveComponent. The push is either away from a point
 * or along a left/right direction. The owning tree's unit is passed as the source.
 */
using Fix;
using ETModel;
using NPBehave;
using System;

namespace ETHotfix
{
    /// <summary>
    /// 击退
    /// </summary>
    [Serializable]
    [NodeMenuLabel("4_效果/击退")]
    public class NPHitBack : NPImpactData
    {
        [CustomLabel("距离")]
        public float Distance;
        [CustomLabel("释放者前方")]
        public bool RefSelfForward;
        [CustomLabel("释放者位置差")]
        public bool RefSelfPos;
        [CustomLabel("以位置击退（默认左右）")]
        public bool IsPos;

        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            // A missing, dead or immovable target, or a tree without a unit, ends with success.
            if (target == null || target.IsDie || target.MoveComponent == null) return true;
            var tree = OwnerRuntimeTree as ETRuntimeTree;
            if (tree?.SubUnit == null) return true;

            if (IsPos)
            {
                Fix3 pos;
                if (RefSelfPos)
                {
                    pos = tree.SubUnit.Position;
                }
                else
                {
                    // UnAvailable is checked only on this path, before the release data is read.
                    if (UnAvailable) return false;
                    var releaseData = battleField.SkillRelease.Get(releaseID);
                    pos = releaseData.Query<Fix3>("Position");
                }

                target.MoveComponent.PlayHitBack(Distance, pos, tree.SubUnit.Id);
            }
            else
            {
                var backDir = 0;
                // RefSelfPos is checked before RefSelfForward, and with neither set the direction
                // stays 0. For example, caster x 3 and target x 5 give 1.
                if (RefSelfPos) backDir = tree.SubUnit.Position.x <= target.Position.x ? 1 : -1;
                else if (RefSelfForward) backDir = tree.SubUnit.Forward;
                target.MoveComponent.PlayHitBack(Distance, backDir, tree.SubUnit.Id);
            }

            return true;
        }
    }
}
