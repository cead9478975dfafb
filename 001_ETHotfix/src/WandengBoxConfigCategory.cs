/*
 * Declares the category for WandengBoxConfig rows. It is bound to the "Theme/WandengBoxConfig"
 * resource and published as the static Instance once base EndInit finishes.
 */
using System;
using System.Runtime.CompilerServices;
using MongoDB.Bson.Serialization.Attributes;
using ETModel;

namespace ETHotfix
{
    [ConfigAttribute(-1073741568)]
    /// <summary>
    /// 万灯摇曳 - 幸运宝箱配置
    /// 编辑器路径: Config\Editor\WandengBox.xlsx
    /// </summary>
	public class WandengBoxConfigCategory : ACategory<WandengBoxConfig>
	{
	    public static WandengBoxConfigCategory Instance;

		public override Type ConfigType { get { return typeof(WandengBoxConfig); } }

		public override string ConfigFile { get { return "Theme/WandengBoxConfig"; } }

		public override void EndInit()
		{
			base.EndInit();
			// Instance is assigned after base.EndInit, so it only ever refers to a fully ended
			// category.
			Instance = this;
        }
    }
}
