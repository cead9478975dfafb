/*
 * Declares the category for VoidClashShopConfig rows as a ThemeConfigCategory. It is bound to the
 * "Theme/VoidClashShopConfig" resource and exposed through the static Instance once base EndInit
 * completes.
 */
using System;
using System.Runtime.CompilerServices;
using MongoDB.Bson.Serialization.Attributes;
using ETModel;

namespace ETHotfix
{
    [ConfigAttribute(-1073741568)]
    /// <summary>
    /// 机甲大战 - 商店配置
    /// 编辑器路径: Config\Editor\VoidClashShop.xlsx
    /// </summary>
	public class VoidClashShopConfigCategory : ThemeConfigCategory
	{
	    public static VoidClashShopConfigCategory Instance;

		public override Type ConfigType { get { return typeof(VoidClashShopConfig); } }

		public override string ConfigFile { get { return "Theme/VoidClashShopConfig"; } }

		public override void EndInit()
		{
			base.EndInit();
			// Assigned after base.EndInit, never before, so Instance never points at a
			// half-initialized category.
			Instance = this;
        }
    }
}
