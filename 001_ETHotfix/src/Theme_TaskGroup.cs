/*
 * Runs a milestone task theme where each task type has one indexed row. The task-finish callback
 * registered in OnInitialized checks the reported argument against that row's TaskArg by ArgType.
 * It then adds progress under the task type id. Task payout on expiry is turned off by an empty
 * override.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 里程碑积累任务，积累时解锁属于该任务组的集合任务
    /// 每项任务对应任务配置表的一行
    /// </summary>
    public class Theme_TaskGroup : Theme_ExpiredTask
    {
        protected Dictionary<int, ThemeTaskPoolConfig> m_TaskTypes = new Dictionary<int, ThemeTaskPoolConfig>();  // 任务类型索引
        /// <summary>
        /// Holds one row per task type; when several rows share a type, the last one read wins.
        /// </summary>
        protected Dictionary<int, ThemeTaskConfig> m_Tasks = new Dictionary<int, ThemeTaskConfig>();  // 里程碑任务索引

        protected override void OnInitialized()
        {
            var category = Config.GetTaskCategory();
            if (category == null)
            {
                Log.Error($"未找到配置{Config.Task}，需要生成对应的服务端代码并重新编译。");
                return;
            }

            foreach (var config in category.Values)
            {
                m_Tasks[config.TaskId] = config;
                m_TaskTypes[config.TaskId] = config.Task;
            }

            // 通知任务达成
            ThemeComponentSystem.Register(SingleComponent<ThemeComponent>.Instance, OnTaskFinish);
        }

        [Conditional("DEBUG")]
        private void Validate(ThemeTaskConfigCategory category)
        {
            var task2Arg = new Dictionary<int, int>();
            foreach (var config in category.Values)
            {
                // Specific tasks and type 34 skip this check; every other type must use a single
                // TaskArg across its rows, because OnTaskFinish checks only the indexed row.
                if (config.Task.IsSpecific || config.TaskId == 34) continue;  // 特殊需求跳过验证
                if (task2Arg.TryGetValue(config.TaskId, out int value))
                {
                    if (value != config.TaskArg) Log.Error($"主题任务配置{category.ConfigType.Name}任务类型{config.TaskId}不支持不同任务参数({value}/{config.TaskArg})");
                }
                else task2Arg.Add(config.TaskId, config.TaskArg);
            }
        }

        /// <summary>
        /// Left empty, so this method pays no task rewards on expiry.
        /// </summary>
        protected override void DoExpireTaskBonus(Role role, Theme theme, bool expired = true)
        {
        }

        private void OnTaskFinish(Role role, int taskId, int value, int taskArg)
        {
            if (!m_TaskTypes.TryGetValue(taskId, out ThemeTaskPoolConfig taskType)) return;  // 不归本活动管
            var theme = role.GetTheme(Index);
            if (theme != null)
            {
                var config = m_Tasks[taskId];
                // These checks reject rather than select: 1 needs equality, 2 an argument no
                // higher than TaskArg, and 3 one no lower. With TaskArg 10 and ArgType 2, an
                // argument of 12 returns early while 8 progresses, and other ArgType values always
                // pass.
                if (taskType.ArgType > 0)
                {
                    switch (taskType.ArgType)
                    {
                        case 1:
                            if (taskArg != config.TaskArg) return;
                            break;
                        case 2:
                            if (taskArg > config.TaskArg) return;
                            break;
                        case 3:
                            if (taskArg < config.TaskArg) return;
                            break;
                    }
                }
                // Progress is keyed by the task type id rather than by the row's Id.
                theme.AddTaskProgress(config.TaskId, value, taskType);
            }
        }
    }
}
