/*
 * Runs a timed charge on a target unit inside a skill release and reports whether the charge
 * finished, was cut short, or was dropped. Execute waits one frame at a time and checks the
 * release's IsInterrupt flag after each wait. One of two listeners can set that flag: a once-only
 * subscription to control effects on the unit, or a damage hook that adds up damage against a
 * share of max HP. RegisterInterrupt is called with true before the loop and with false on every
 * exit after it, so a listener does not outlive the charge.
 */
using ETModel;
using NPBehave;
using System;

namespace ETHotfix
{
    [System.Serializable]
    [NodeMenuLabel("4_效果/蓄力")]
    public class NPHold : NPImpactData
    {
        /// <summary>
        /// Compared with passTime, which grows by 0.2 for each frame wait, so a HoldTime of 1 takes
        /// about five frame waits.
        /// </summary>
        [CustomLabel("蓄力时间")]
        public float HoldTime = 0;
        /// <summary>
        /// Picks the listener in RegisterInterrupt; an empty string registers none.
        /// </summary>
        [Popup(new string[] { "", "LimitControled", "MaxHpDamage" }, new string[] { "无", "受到控制", "受到最大血量百分比伤害" })]
        [CustomLabel("打断类型")]
        public string Interrupt = string.Empty;
        /// <summary>
        /// Used only by MaxHpDamage, as a percent of the target's MaxHp: 30 with MaxHp 1000 gives a
        /// threshold of 300 damage.
        /// </summary>
        [CustomLabel("打断值")]
        public float InterruptValue = 0;
        /// <summary>
        /// Percent of the skill's CoolTime passed to ResetTime after an interrupt; 0 or less skips
        /// the reset.
        /// </summary>
        [CustomLabel("被打断返回CD")]
        public float InterruptCD = 0;
        [CustomLabel("提示语")]
        public string HoldTip;
        [CustomLabel("带单位名")]
        public bool WithName;
        /// <summary>
        /// A non-empty value turns on tutorial events published under the key
        /// "{TutorialType}Tutorial".
        /// </summary>
        [CustomLabel("引导类型")]
        public string TutorialType;
        [CustomLabel("是否释放者")]
        public bool IsSelf;
        protected override void OnInit()
        {
            IsSelfTarget = IsSelf;
        }
        public async override ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            // These two checks come before anything is registered: an unavailable node fails with
            // false, and a missing or dead target counts as done with true.
            if (UnAvailable)
            {
                return false;
            }

            if (target == null || target.IsDie)
            {
                return true;
            }
            var releaseData = battleField.SkillRelease.Get(releaseID);
            SkillData skillData = releaseData.Query<SkillData>("SkillData");

            // The completed and interrupted branches below pass false again.
            target.RefreshCustomeAI(true);

            Fix64 holdTime = HoldTime;
            string tutorialType = TutorialType;
            bool isTutorial = !string.IsNullOrEmpty(tutorialType);
            string eventKey = string.Empty;
            bool firstTutorial = isTutorial;
            if (isTutorial)
            {
                eventKey = $"{tutorialType}Tutorial";
            }
            Fix64 passTime = Fix64.zero;
            string interruptType = Interrupt;
            RegisterInterrupt(interruptType, skillData, releaseData, target, true);
            // With HoldTime 0 the loop never runs and the charge goes straight to the completed
            // branch.
            while (passTime < holdTime)
            {
                passTime += 0.2f;
                await skillData.BattleField.FrameTimer.WaitAsync(1);
                // A death or unavailability mid-charge removes the listener and fails, skipping
                // the tutorial events and the AI reset below.
                if (target.IsDie || UnAvailable)
                {
                    RegisterInterrupt(interruptType, skillData, releaseData, target, false);
                    return false;
                }
                else
                {                    
                    // The flag is read only after the frame wait, so a flag set during a frame
                    // ends the loop at the next check.
                    if(releaseData.QueryBoolean("IsInterrupt"))
                    {
                        break;
                    }
                    if (firstTutorial)
                    {
                        // Step 1 fires once, when passTime first reaches 0.5; with steps of 0.2
                        // that is the third pass.
                        if (passTime >= 0.5f)
                        {
                            firstTutorial = false;
                            battleField.MsgManager.Publish(eventKey, 1);
                        }
                    }
                }
            }

            // This runs for both a finished loop and a break, pairing the registration made before
            // the loop.
            RegisterInterrupt(interruptType, skillData, releaseData, target, false);
            if(UnAvailable)
            {
                return false;
            }
            // Interrupted branch: publishes tutorial step 2 and may shorten the cooldown; the
            // completed branch publishes step 3 instead.
            if (releaseData.QueryBoolean("IsInterrupt"))
            {
                if (isTutorial)
                {
                    battleField.MsgManager.Publish(eventKey, 2);
                }
                if(UnAvailable)
                {
                    return false;
                }
                target.RefreshCustomeAI(false);
                Fix64 interruptCD = InterruptCD;
                if (interruptCD > 0)
                {
                    // Example: CoolTime 10 with InterruptCD 50 passes 5 to ResetTime.
                    skillData.ResetTime(skillData.CoolTime * interruptCD / 100f);
                }
                return true;
            }
            else
            {
                if (isTutorial)
                {
                    battleField.MsgManager.Publish(eventKey, 3);
                }
                if (UnAvailable)
                {
                    return false;
                }
                target.RefreshCustomeAI(false);
                return true;
            }
        }

        /// <summary>
        /// Unknown types do nothing. Removing a listener needs the same type as registering it,
        /// which is why Execute reads Interrupt into a local once and uses it for both calls.
        /// </summary>
        public void RegisterInterrupt(string type, SkillData skillData, DData releaseData, SubUnit target, bool isRegist)
        {
            if (string.IsNullOrEmpty(type))
            {
                return;
            }
            switch(type)
            {
                //受到控制
                case "LimitControled":
                    {
                        OnLimitControled(type, skillData, releaseData, target, isRegist);
                        break;
                    }
                //受到最大血量百分比伤害
                case "MaxHpDamage":
                    {
                        OnMaxHpDamage(type, skillData, releaseData, target, isRegist);
                        break;
                    }
            }
        }

        public void OnLimitControled(string type, SkillData skillData, DData releaseData, SubUnit target, bool isRegist)
        {
            // The release's IID is the subscription key, so UnsubscribeOnce with the same key
            // removes this subscription.
            long iid = releaseData.QueryLong("IID");
            if (isRegist)
            {
                target.SubscribeOnce("UnitLimitControled", (long _iid) => 
                {
                    // The event carries a unit id; only control applied to this target interrupts.
                    if(_iid == target.Id)
                    {
                        if (GlobalConstant.PrintBattleLog)
                        {
                            target.BattleField.BattleInfo.AddLog($"{SingleComponent<UnitHelper>.Instance.GetUnitFullName(target.UnitId)} 蓄力技能被打断！", target.IsEnemy);
                        }
                        releaseData.SetBoolean("IsInterrupt", true);
                    }
                }, iid);
            }
            else
            {
                target.UnsubscribeOnce(iid);
            }
        }
        public void OnMaxHpDamage(string type, SkillData skillData, DData releaseData, SubUnit target, bool isRegist)
        {
            if (isRegist)
            {
                long iid = releaseData.QueryLong("IID");
                // Worked out in Fix64, then cut to int: InterruptValue 25 with MaxHp 1000 gives
                // 250.
                int totalInterruptValue = (int)((Fix64)InterruptValue / 100 * target.MaxHp);
                // OnDamage receives only the unit, so the threshold, the running total and the
                // release id go on the target's BattleData. The shared HoldProgressDamage starts
                // back at 0.
                target.BattleData.SetOther("InterruptId", iid);
                target.BattleData.SetOther("InterruptValue", totalInterruptValue);
                target.BattleData.SetOther("InterruptCostValue", 0);
                target.BattleField.BattleInfo.Other.Set("HoldProgressDamage", (Fix64)0);
                // OnDamage is a method of this node, so the -= below with the same node removes
                // the handler added here.
                target.OnDamageAction += OnDamage;
            }
            else
            {
                target.OnDamageAction -= OnDamage;
            }
        }
        void OnDamage(SubUnit unit)
        {
            long iid = unit.BattleData.QueryLong("InterruptId");
            // Damage after the release is gone is ignored.
            if (unit.BattleField.UnAvailableSkill(iid))
            {
                return;
            }
            DData releaseData = unit.BattleField.SkillRelease.Get(iid);
            int totalInterruptValue = unit.BattleData.QueryInt("InterruptValue");
            int curInterruptValue = unit.BattleData.QueryInt("InterruptCostValue");
            // Once the threshold is reached, later hits change nothing. With a threshold of 0 this
            // returns on every hit, since the total starts at 0, so damage never interrupts.
            if (curInterruptValue >= totalInterruptValue)
            {
                return;
            }
            curInterruptValue += unit.LastDamage;
            unit.BattleData.SetOther("InterruptCostValue", curInterruptValue);
            // Example: threshold 300, hits of 120 then 200 give progress 0.4, then 320/300, about
            // 1.07, which interrupts.
            Fix64 holdProgressDamage = (Fix64)curInterruptValue / totalInterruptValue;
            unit.BattleField.BattleInfo.Other.Set("HoldProgressDamage", holdProgressDamage);
            if (holdProgressDamage >= 1)
            {
                if (GlobalConstant.PrintBattleLog)
                {
                    unit.BattleField.BattleInfo.AddLog($"{SingleComponent<UnitHelper>.Instance.GetUnitFullName(unit.UnitId)} 蓄力技能被打断！", unit.IsEnemy);
                }
                releaseData.SetBoolean("IsInterrupt", true);
            }
        }
    }
}
