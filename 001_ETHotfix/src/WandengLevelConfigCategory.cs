/*
 * Declares the category for WandengLevelConfig rows as a ThemeConfigCategory. It reads
 * "Theme/WandengLevelConfig" and is published as the static Instance after base EndInit.
 */
using System;
using System.Runtime.CompilerServices;
using MongoDB.Bson.Serialization.Attributes;
using ETModel;

namespace ETHotfix
{
    [ConfigAttribute(-1073741568)]
    /// <summary>
    /// 万灯摇曳 - 关卡配置
    /// 编辑器路径: Config\Editor\WandengLevel.xlsx
    /// </summary>
	public class WandengLevelConfigCategory : ThemeConfigCategory
	{
	    public static WandengLevelConfigCategory Instance;

		public override Type ConfigType { get { return typeof(WandengLevelConfig); } }

		public override string ConfigFile { get { return "Theme/WandengLevelConfig"; } }

		public override void EndInit()
		{
			base.EndInit();
			// Instance is only set after the base work completes, so it never exposes a partly
			// ended category.
			Instance = this;
        }
    }
}
