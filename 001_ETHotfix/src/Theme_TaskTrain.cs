/*
 * Runs a development goal theme that inherits milestone task tracking but does nothing on step. On
 * expiry it pays every finished, unclaimed milestone config. It also pays every unclaimed task
 * that meets its condition in each group reached by StepDays, all in one send. A claim pays either
 * a single type-34 task or every finished task in the claimed task's group.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 组合任务累积解锁式（发展目标）
    /// 以活动开始到现在的进度来考量是否解锁
    /// </summary>
    public class Theme_TaskTrain : Theme_TaskGroup
    {
        /// <summary>
        /// Left empty, so rewards are paid only on claim and on expiry.
        /// </summary>
        protected override void OnStep(Role role, Theme theme) { }

        protected override void DoExpireTaskBonus(Role role, Theme theme, bool expired = true)
        {
            var builder = BonusInfos.Create();
            var configs = theme.GetConfigs();
            foreach (var pair in configs)
            {
                // Every finished and unclaimed config is paid here, key 0 included.
                if (theme.IsBonused(pair.Key) || !theme.IsFinish(pair.Key)) continue;
                theme.SetBonused(pair.Key);
                LogToDB(role, pair.Key, expired, false);

                builder.Add(pair.Value.GetFinalBonusInfos());
            }

            // 前N组 [Cond-Today]
            var progress = theme.StepDays;
            var category = theme.GetTaskCategory();
            foreach (int group in category.GetGroups())
            {
                // The loop stops at the first group number above StepDays; if GetGroups yields 1,
                // 3 and 5 with StepDays 3, groups 1 and 3 are paid and 5 is not.
                if (progress < group) break;
                var pair = category.GetBounds(group);
                int low = pair.Item1;
                int high = pair.Item2;
                var firstUnBonus = Theme.TaskBonusFlag.FirstFalse(theme, high, low);
                // Scanning runs from FirstFalse's result up to high, and a result above high skips
                // the group.
                if (high >= firstUnBonus)
                {
                    for (int i = firstUnBonus; i <= high; i++)
                    {
                        if (theme.IsTaskBonused(i)) continue;
                        var config = category.Get(i);
                        // Rows missing from the category or below their condition stay unclaimed.
                        if (config != null && theme.GetTaskProg(i) >= config.Cond)
                        {
                            theme.SetTaskBonused(i);
                            LogTask(role, i, expired, false);

                            builder.Add(config.GetBonusInfos());
                        }
                    }
                }
            }

            if (!builder.IsEmpty) SendBonus(role, theme, builder.Export(), expired);
        }

        public override string DoBonusTask(Role role, int task)
        {
            var theme = role.GetTheme(Index);
            if (theme == null) return "Activity_Expired";

            var target = theme.GetTaskConfig(task);
            if (target == null) return Localize.Data_Error;
            // A type-34 task is claimed on its own and returns Data_Error when it is already
            // claimed or unfinished.
            if (target.TaskId == 34)
            {
                if (theme.IsTaskBonused(task) || !theme.IsTaskFinish(task)) return Localize.Data_Error;
                theme.SetTaskBonused(task);
                role.GiveBonus(target.GetBonusInfos(), Name);

                LogTask(role, task, false, false);
                return null;
            }

            var configs = theme.GetTasks();
            if (configs != null)
            {
                var builder = BonusInfos.Create();
                foreach (var pair in configs)
                {
                    // Claiming any other task pays every finished, unclaimed, non-free task in the
                    // same group except type 34, and returns null even when nothing was paid.
                    if (pair.Value.IsFree || theme.IsTaskBonused(pair.Key) || !theme.IsTaskFinish(pair.Key) || pair.Value.Group != target.Group || pair.Value.TaskId == 34) continue;
                    theme.SetTaskBonused(pair.Key);
                    LogTask(role, pair.Key, false, false);

                    builder.Add(pair.Value.GetBonusInfos());
                }

                // The group's rewards go straight to the role instead of through SendBonus.
                if (!builder.IsEmpty) role.GiveBonus(builder.Export(), Name);
            }

            return null;
        }
    }
}
