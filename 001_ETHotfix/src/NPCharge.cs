/*
 * Moves a unit through a configured charge. Execute puts the target into the run state and
 * optional move animation, then waits out an optional delay. It then registers a per-frame update
 * action on the battle field while SkillHelper.DoMoveTask drives the movement. When the move ends,
 * the target goes back to Idle and its AI is refreshed. The update action and the move task share
 * one pooled dictionary. The task's callback clears that dictionary, and it is released only after
 * the update action has been removed.
 */
using Fix;
using System;
using System.Collections.Generic;
using ETModel;
using NPBehave;

namespace ETHotfix
{
    /// <summary>
    /// 冲锋
    /// </summary>
    [Serializable]
    [NodeMenuLabel("4_效果/冲锋")]
    public class NPCharge : NPImpactData
    {
        /// <summary>
        /// OnInit copies this value into IsSelfTarget.
        /// </summary>
        [CustomLabel("是否释放者")]
        public bool IsSelf;

        [CustomLabel("数据")]
        public MoveData Data = new MoveData();

        [SerializeReference]
        [Reference]
        public NPGetSkillTarget SelectData = new NPGetSkillTarget();

        /// <summary>
        /// Invoked once after the move task completes, then set to null so it cannot fire on a
        /// later run.
        /// </summary>
        private Action m_ChargeDoneAction;

        /// <summary>
        /// Registers a buff id with SkillHelper for every entry of BuffList and BackBuffList; a
        /// null list is skipped.
        /// </summary>
        protected override void OnInit()
        {
            IsSelfTarget = IsSelf;
            var buffList = Data.BuffList?.List;
            if (buffList != null)
            {
                for (int i = 0; i < buffList.Count; i++)
                {
                    var singleBuffData = buffList[i];
                    SingleComponent<SkillHelper>.Instance.InitBuffId(RuntimeTree, singleBuffData, false);
                }
            }
            buffList = Data.BackBuffList?.List;
            if (buffList != null)
            {
                for (int i = 0; i < buffList.Count; i++)
                {
                    var singleBuffData = buffList[i];
                    SingleComponent<SkillHelper>.Instance.InitBuffId(RuntimeTree, singleBuffData, false);
                }
            }
        }

        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            // An unavailable node reports failure. A missing or dead target reports success
            // without any movement.
            if (UnAvailable) return false;
            if (target == null || target.IsDie) return true;

            var tree = OwnerRuntimeTree as ETRuntimeTree;

            // Passing true here pairs with the RefreshCustomeAI(false) calls on both exit paths
            // below.
            target.RefreshCustomeAI(true);

            // A unit other than the tree owner is turned to face the same way as the owner.
            if (tree.SubUnit != target)
            {
                target.SetFlipX(tree.SubUnit.FlipX);
            }
            if (!string.IsNullOrEmpty(Data.AnimName))
            {
                // The animation name is stored under "Motion_Move" and reset to an empty string on
                // both exit paths.
                target.BattleData.SetOther("Motion_Move", Data.AnimName);
            }
            target.SetUnitState(UnitState.Run);

            // A DelayTime of zero or less skips the wait entirely.
            if (Data.DelayTime > 0)
            {
                // A charge stopped during its delay gives the target back its state, as at the end.
                if (!await tree.BattleField.FrameTimer.WaitAsync(FixHelper.MicroSec(Data.DelayTime)) || UnAvailable)
                {
                    if (!target.IsDie)
                    {
                        if (!string.IsNullOrEmpty(Data.AnimName)) target.BattleData.SetOther("Motion_Move", string.Empty);
                        target.SetUnitState(UnitState.Idle);
                        target.RefreshCustomeAI(false);
                    }
                    return false;
                }
            }

            #region 移动端更新逻辑
            // A zero Area becomes the horizontal distance from the tree's "Position" to the
            // target. For example, x values 2 and 7 give 5. Because this writes into Data, later
            // runs keep 5.
            if (Data.Area == 0)
            {
                Fix3 pos = tree.DData.QueryFix3("Position");
                Data.Area = Fix64.Abs(pos.x - target.Position.x).flt_value;
            }
            // Both keys start at the target's position before the update action first runs.
            OwnerRuntimeTree.DData.Set("Charge_LastMovePos", target.Position);
            OwnerRuntimeTree.DData.Set("Charge_MovePos", target.Position);
            var updateDict = Pools.GetDict<long, Fix64>();
            Action<SubUnit> updateAction = (SubUnit item) =>
            {
                SingleComponent<SkillHelper>.Instance.MoveUpdateAction(tree, Data, item, SelectData, updateDict);
            };
            // The same id is used to remove the update action after the move.
            var actionId = battleField.IDGenerater.Get();
            battleField.MsgManager.Publish("AddBattleUpdateAction", actionId, updateAction);
            // Execution stays here until the move task finishes; the lambda passed in clears
            // updateDict.
            await SingleComponent<SkillHelper>.Instance.DoMoveTask(tree, Data, () => updateDict.Clear(), target);
            m_ChargeDoneAction?.Invoke();
            m_ChargeDoneAction = null;
            // Removal happens before the dictionary goes back to the pool, so the update action
            // never touches a released dictionary.
            battleField.MsgManager.Publish("RemoveBattleUpdateAction", actionId);
            Pools.Release(updateDict);
            #endregion

            // A target that died during the charge is left as it is; only a living one is reset.
            if (!target.IsDie)
            {
                if (!string.IsNullOrEmpty(Data.AnimName))
                {
                    target.BattleData.SetOther("Motion_Move", string.Empty);
                }
                target.SetUnitState(UnitState.Idle);
                target.RefreshCustomeAI(false);
            }

            return true;
        }

        /// <summary>
        /// Adds Effect and HitEffect unconditionally. For each skin it adds skin-prefixed names, so
        /// skin "A_" and Effect "Dash" add "A_Dash". The models of both buff lists are added last.
        /// </summary>
        public override List<string> GetAllModels()
        {
            var ret = new List<string>();
            if (Data != null)
            {
                ret.Add(Data.Effect);
                ret.Add(Data.HitEffect);
                if (Data.Skins != null && Data.Skins.Count > 0)
                {
                    for (int i = 0; i < Data.Skins.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(Data.Effect)) ret.Add(Data.Skins[i] + Data.Effect);
                        if (!string.IsNullOrEmpty(Data.HitEffect)) ret.Add(Data.Skins[i] + Data.HitEffect);
                    }
                }
                if (Data.BuffList != null)
                {
                    foreach (var item in Data.BuffList)
                    {
                        ret.AddRange(item.GetAllModels(item));
                    }
                }
                if (Data.BackBuffList != null)
                {
                    foreach (var item in Data.BackBuffList)
                    {
                        ret.AddRange(item.GetAllModels(item));
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Combines the charge's own skins with those reported by each buff in both lists.
        /// </summary>
        public override List<string> GetSkins()
        {
            var ret = new List<string>();
            if (Data?.Skins != null) ret.AddRange(Data.Skins);
            if (Data?.BuffList != null)
            {
                foreach (var item in Data.BuffList)
                {
                    ret.AddRange(item.GetSkins(item));
                }
            }
            if (Data?.BackBuffList != null)
            {
                foreach (var item in Data.BackBuffList)
                {
                    ret.AddRange(item.GetSkins(item));
                }
            }
            return ret;
        }
    }
}
