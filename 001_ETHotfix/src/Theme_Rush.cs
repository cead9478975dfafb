/*
 * Handles a rush theme whose progress is shared through a module. The module is looked up once in
 * OnInitialized, and it is started and stopped along with the theme's schedule. SyncModule copies
 * the module's working progress into the role's theme. On expiry, unclaimed milestone and task
 * rewards whose conditions the progress meets are gathered into one bonus batch and sent together.
 */
using System;
using ETModel;

namespace ETHotfix
{
    public class Theme_Rush : Theme_Expired
    {
        /// <summary>
        /// Stays null until OnInitialized runs, after which start, stop, sync and the expiry payout
        /// all read it.
        /// </summary>
        protected ThemeRushModule m_Module;

        protected override void OnInitialized()
        {
            m_Module = ThemeComponentSystem.GetModule<ThemeRushModule>(SingleComponent<ThemeComponent>.Instance, "ThemeRush");
        }

        protected override void OnStart(TimeScheduler scheduler)
        {
            ThemeModuleSystem.Start(m_Module, this);
        }

        protected override void OnStop(TimeScheduler scheduler)
        {
            ThemeModuleSystem.Stop(m_Module, this);
        }

        protected override void SyncModule(Role role)
        {
            var theme = role.GetTheme(Index);
            if (theme != null) {
                var working = m_Module.GetWorking(ID);
                // Shared progress is overwritten only when the module has a working entry for this
                // theme ID; otherwise the previous ShareProgValue is kept.
                if (working != null) theme.ShareProgValue = working.ProgValue;
            }
        }

        protected override void DoExpiredBonus(Role role, Theme theme, bool expired = true)
        {
            var builder = BonusInfos.Create();
            var prog = theme.ProgValue;
            var maxNo = theme.GetMaxNo();
            // A result of 0 or less skips milestone payout; otherwise entries from that number up
            // to maxNo are checked in order.
            var firstExpired = theme.FirstUnBonus(maxNo);
            if (firstExpired > 0) {
                var configs = theme.GetConfigs();
                for (int i = firstExpired; i <= maxNo; i++) {
                    var config = configs[i];
                    // The loop stops at the first condition above progress, so with ProgValue 25,
                    // firstExpired 1 and Cond values 10, 20, 30, entries 1 and 2 are paid and
                    // entry 3 is left.
                    if (prog < config.Cond) break;
                    theme.SetBonused(i);
                    LogToDB(role, i, expired, false);
                    builder.Add(config.GetFinalBonusInfos());
                }
            }

            // Task rewards are considered only when the role has some progress, so a theme with
            // zero progress gets none.
            if (prog > 0) {
                maxNo = theme.GetMaxTaskId();
                firstExpired = theme.FirstUnBonusTask(maxNo);
                if (firstExpired > 0) {
                    // Task conditions are compared against the larger of the role's progress and
                    // the module's progress, so tasks can complete on shared progress above the
                    // role's own value.
                    prog = Math.Max(prog, ThemeRushModuleSystem.GetProgress(m_Module, theme));
                    var tasks = theme.GetTasks();
                    for (int task = firstExpired; task <= maxNo; task++) {
                        var config = tasks[task];
                        if (prog < config.Cond) break;
                        theme.SetTaskBonused(task);
                        LogTask(role, task, expired, false);
                        builder.Add(config.GetBonusInfos());
                    }
                }
            }

            // Rewards from both loops go out in one send, and nothing is sent when neither loop
            // added any.
            if (!builder.IsEmpty) SendBonus(role, theme, builder.Export(), expired);
        }

        public override string DoBonusTask(Role role, int task)
        {
            var theme = role.GetTheme(Index);
            if (theme == null) return "Activity_Expired";

            // A claim is refused while progress is zero, which matches the expiry path skipping
            // tasks at zero progress.
            if (theme.ProgValue <= 0) return "Activity_RushNone";

            return base.DoBonusTask(role, task);
        }
    }
}
