/*
 * Launches a living target by Distance and High along the owning unit's facing.
 */
using ETModel;
using Fix;
using NPBehave;
using System;

namespace ETHotfix
{
    /// <summary>
    /// 击飞
    /// </summary>
    [Serializable]
    [NodeMenuLabel("4_效果/击飞")]
    public class NPHitFly : NPImpactData
    {
        [CustomLabel("距离")]
        public float Distance = 0.5f;
        [CustomLabel("高度")]
        public float High = 1.5f;

        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (target == null || target.IsDie) return true;
            var tree = OwnerRuntimeTree as ETRuntimeTree;
            // A target without a MoveComponent is skipped, and the node still reports success.
            target.MoveComponent?.PlayHitFly(Distance, High, tree.SubUnit.Forward, tree.SubUnit.Id);
            return true;
        }
    }
}
