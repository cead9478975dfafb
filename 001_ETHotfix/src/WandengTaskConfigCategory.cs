/*
 * Declares the category for WandengTaskConfig rows as a ThemeTaskConfigCategory. It is bound to
 * "Theme/WandengTaskConfig" and published as the static Instance once base EndInit completes.
 */
using System;
using System.Runtime.CompilerServices;
using MongoDB.Bson.Serialization.Attributes;
using ETModel;

namespace ETHotfix
{
    [ConfigAttribute(-1073741568)]
    /// <summary>
    /// 万灯摇曳 - 任务配置
    /// 编辑器路径: Config\Editor\WandengTask.xlsx
    /// </summary>
	public class WandengTaskConfigCategory : ThemeTaskConfigCategory
	{
	    public static WandengTaskConfigCategory Instance;

		public override Type ConfigType { get { return typeof(WandengTaskConfig); } }

		public override string ConfigFile { get { return "Theme/WandengTaskConfig"; } }

		public override void EndInit()
		{
			base.EndInit();
			// Set last, so Instance stays null until the base EndInit has finished.
			Instance = this;
        }
    }
}
