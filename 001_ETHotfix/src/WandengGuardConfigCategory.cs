/*
 * Declares the category for WandengGuardConfig rows. It reads "Theme/WandengGuardConfig" and
 * exposes the category as the static Instance after base EndInit.
 */
using System;
using System.Runtime.CompilerServices;
using MongoDB.Bson.Serialization.Attributes;
using ETModel;

namespace ETHotfix
{
    [ConfigAttribute(-1073741568)]
    /// <summary>
    /// 万灯摇曳 - 守军配置
    /// 编辑器路径: Config\Editor\WandengGuard.xlsx
    /// </summary>
	public class WandengGuardConfigCategory : ACategory<WandengGuardConfig>
	{
	    public static WandengGuardConfigCategory Instance;

		public override Type ConfigType { get { return typeof(WandengGuardConfig); } }

		public override string ConfigFile { get { return "Theme/WandengGuardConfig"; } }

		public override void EndInit()
		{
			base.EndInit();
			// Set last, so any code that finds Instance non-null gets a category whose base
			// EndInit completed.
			Instance = this;
        }
    }
}
