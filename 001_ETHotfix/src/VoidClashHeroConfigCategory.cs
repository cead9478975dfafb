/*
 * Declares the category for VoidClashHeroConfig rows. ConfigType and ConfigFile name the row class
 * and the "Theme/VoidClashHeroConfig" resource, and EndInit then publishes the category as the
 * static Instance.
 */
using System;
using System.Runtime.CompilerServices;
using MongoDB.Bson.Serialization.Attributes;
using ETModel;

namespace ETHotfix
{
    [ConfigAttribute(-1073741568)]
    /// <summary>
    /// 机甲大战 - 英雄配置
    /// 编辑器路径: Config\Editor\VoidClashHero.xlsx
    /// </summary>
	public class VoidClashHeroConfigCategory : ACategory<VoidClashHeroConfig>
	{
	    public static VoidClashHeroConfigCategory Instance;

		public override Type ConfigType { get { return typeof(VoidClashHeroConfig); } }

		public override string ConfigFile { get { return "Theme/VoidClashHeroConfig"; } }

		public override void EndInit()
		{
			base.EndInit();
			// Instance is assigned only after base.EndInit returns, so readers of it see a
			// finished category; a later EndInit replaces it.
			Instance = this;
        }
    }
}
