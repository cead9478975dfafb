/*
 * Declares the category for WandengBlessConfig rows. It ties the row class to the
 * "Theme/WandengBlessConfig" resource and publishes the category as the static Instance after base
 * EndInit.
 */
using System;
using System.Runtime.CompilerServices;
using MongoDB.Bson.Serialization.Attributes;
using ETModel;

namespace ETHotfix
{
    [ConfigAttribute(-1073741568)]
    /// <summary>
    /// 万灯摇曳 - 祈福配置
    /// 编辑器路径: Config\Editor\WandengBless.xlsx
    /// </summary>
	public class WandengBlessConfigCategory : ACategory<WandengBlessConfig>
	{
	    public static WandengBlessConfigCategory Instance;

		public override Type ConfigType { get { return typeof(WandengBlessConfig); } }

		public override string ConfigFile { get { return "Theme/WandengBlessConfig"; } }

		public override void EndInit()
		{
			base.EndInit();
			// Set only after base.EndInit has finished, so Instance stays null until then.
			Instance = this;
        }
    }
}
