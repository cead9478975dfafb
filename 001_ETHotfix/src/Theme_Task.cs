/*
 * Runs a collection task theme. Task rows are indexed by task type in OnInitialized, and progress
 * arrives through a task-finish callback registered with the theme component. The callback matches
 * the reported argument against each row's TaskArg using the type's ArgType rule, then adds
 * progress to the role's theme. On each step, finished but unclaimed daily-reset tasks are paid in
 * one batch. Validate is a DEBUG-only check of the task configuration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 集合任务
    /// 每项任务对应任务配置表的一行
    /// </summary>
    public class Theme_Task : Theme_ExpiredTask
    {
        /// <summary>
        /// OnTaskFinish uses this map both to decide whether a task type belongs to this theme and
        /// to read its ArgType and DataKey.
        /// </summary>
        protected Dictionary<int, ThemeTaskPoolConfig> m_TaskTypes = new Dictionary<int, ThemeTaskPoolConfig>();  // 任务类型索引
        /// <summary>
        /// Each task type id maps to all of this theme's task rows of that type.
        /// </summary>
        protected Dictionary<int, List<ThemeTaskConfig>> m_Tasks = new Dictionary<int, List<ThemeTaskConfig>>();  // 任务索引

        protected override void OnInitialized()
        {
            var category = Config.GetTaskCategory();
            if (category == null)
            {
                Log.Error($"未找到配置{Config.Task}，需要生成对应的服务端代码并重新编译。");
                return;
            }

            foreach (var config in category.Values) {
                m_Tasks.Add(config.TaskId, config);
                m_TaskTypes[config.TaskId] = config.Task;
            }

            // 通知任务达成
            ThemeComponentSystem.Register(SingleComponent<ThemeComponent>.Instance, OnTaskFinish);
        }

        [Conditional("DEBUG")]
        private void Validate(ThemeTaskConfigCategory category)
        {
            // Keeps the first TaskArg seen for each task type and logs an error when a later
            // DataKey row of that type uses another argument, since the DataKey path reads only
            // the first row.
            var task2Arg = new Dictionary<int, int>();
            foreach (var config in category.Values)
            {
                if (string.IsNullOrEmpty(config.Task.DataKey)) continue;  // 普通任务不需要验证
                if (task2Arg.TryGetValue(config.TaskId, out int value) && config.TaskArg != value)
                {
                    Log.Error($"主题任务配置{category.ConfigType.Name}不支持同时配置多个任务类型{config.TaskId}");
                }
                task2Arg[config.TaskId] = config.TaskArg;
            }
        }

        protected override void OnStep(Role role, Theme theme)
        {
            // 跨天重置每日任务：检查
            var tasks = theme.GetTasks();
            if (tasks != null)
            {
                var builder = BonusInfos.Create();
                foreach(var pair in tasks)
                {
                    // Only non-free tasks with Reset 1 that are finished but unclaimed are paid
                    // here, and each is marked and logged as an expiry claim first.
                    if (pair.Value.IsFree || pair.Value.Reset != 1 || theme.IsTaskBonused(pair.Key) || !theme.IsTaskFinish(pair.Key)) continue;
                    theme.SetTaskBonused(pair.Key);
                    LogTask(role, pair.Key, true, false);

                    builder.Add(pair.Value.GetBonusInfos());
                }

                // All qualifying tasks are sent as one bonus, and nothing is sent when none
                // qualify.
                if (!builder.IsEmpty) SendBonus(role, theme, builder.Export());
            }
        }

        private void OnTaskFinish(Role role, int taskId, int value, int taskArg)
        {
            if (!m_TaskTypes.TryGetValue(taskId, out ThemeTaskPoolConfig taskType)) return;  // 不归本活动管
            var theme = role.GetTheme(Index);
            if (theme != null)
            {
                var configs = m_Tasks[taskId];  // 当前活动下的所有任务配置
                if (!string.IsNullOrEmpty(taskType.DataKey))
                {
                    // Task types with a DataKey use only the first row of the type, and progress
                    // is added only when the argument equals that row's TaskArg.
                    var config = configs[0];
                    if (taskArg == config.TaskArg) theme.AddTaskProgress(config.Id, value, taskType);
                }
                else
                {
                    // ArgType picks the match rule: 1 needs an equal argument, 2 an argument at or
                    // below TaskArg, and 3 one at or above it. For example, with argument 5 and
                    // ArgType 3, rows with TaskArg 3 and 5 progress while a row with 7 does not.
                    // Any other positive ArgType matches no row.
                    if (taskType.ArgType > 0)
                    {
                        switch (taskType.ArgType)
                        {
                            case 1:
                                foreach (var config in configs)
                                {
                                    if (taskArg == config.TaskArg) theme.AddTaskProgress(config.Id, value, taskType);
                                }
                                break;
                            case 2:
                                foreach (var config in configs)
                                {
                                    if (taskArg <= config.TaskArg) theme.AddTaskProgress(config.Id, value, taskType);
                                }
                                break;
                            case 3:
                                foreach (var config in configs)
                                {
                                    if (taskArg >= config.TaskArg) theme.AddTaskProgress(config.Id, value, taskType);
                                }
                                break;
                        }
                    }
                    else
                    {
                        // An ArgType of 0 or less ignores the argument and advances every row of
                        // the type.
                        foreach (var config in configs)
                        {
                            theme.AddTaskProgress(config.Id, value, taskType);
                        }
                    }
                }
            }
        }
    }
}
