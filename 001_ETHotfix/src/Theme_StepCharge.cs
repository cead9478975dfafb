/*
 * After a successful task claim, the claimed task number is stored in ProgValue2, so it holds the
 * most recently claimed task; a failed claim leaves it unchanged.
 */
using System;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 累计充值基金 或 累计购物基金
    /// </summary>
    public class Theme_StepCharge : Theme_ExpiredTask
    {
        public override string DoBonusTask(Role role, int task)
        {
            var ret = base.DoBonusTask(role, task);
            if(ret == null)
            {
                var theme = role.GetTheme(Index);
                theme.ProgValue2 = task;
            }
            return ret;
        }
    }
}
