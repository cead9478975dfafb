/*
 * Declares the category for VoidClashTaskConfig rows as a ThemeTaskConfigCategory. It reads
 * "Theme/VoidClashTaskConfig" and becomes reachable through the static Instance once base EndInit
 * has run.
 */
using System;
using System.Runtime.CompilerServices;
using MongoDB.Bson.Serialization.Attributes;
using ETModel;

namespace ETHotfix
{
    [ConfigAttribute(-1073741568)]
    /// <summary>
    /// 机甲大战 - 任务配置
    /// 编辑器路径: Config\Editor\VoidClashTask.xlsx
    /// </summary>
	public class VoidClashTaskConfigCategory : ThemeTaskConfigCategory
	{
	    public static VoidClashTaskConfigCategory Instance;

		public override Type ConfigType { get { return typeof(VoidClashTaskConfig); } }

		public override string ConfigFile { get { return "Theme/VoidClashTaskConfig"; } }

		public override void EndInit()
		{
			base.EndInit();
			// Instance is set last, after the base work, so a second EndInit call simply replaces
			// it with this object.
			Instance = this;
        }
    }
}
