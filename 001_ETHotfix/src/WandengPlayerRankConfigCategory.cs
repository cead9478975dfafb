/*
 * Declares the personal-rank reward category as a RankGroupBonusConfigCategory over
 * WandengPlayerRankConfig rows. It is read from "Theme/WandengPlayerRankConfig" and exposed as the
 * static Instance after base EndInit.
 */
using System;
using System.Runtime.CompilerServices;
using MongoDB.Bson.Serialization.Attributes;
using ETModel;

namespace ETHotfix
{
    [ConfigAttribute(1073742080)]
    /// <summary>
    /// 万灯摇曳 - 个人排行奖励配置
    /// 编辑器路径: Config\Editor\WandengPlayerRank.xlsx
    /// </summary>
	public class WandengPlayerRankConfigCategory : RankGroupBonusConfigCategory
	{
	    public static WandengPlayerRankConfigCategory Instance;

		public override Type ConfigType { get { return typeof(WandengPlayerRankConfig); } }

		public override string ConfigFile { get { return "Theme/WandengPlayerRankConfig"; } }

		public override void EndInit()
		{
			base.EndInit();
			// Assigned after base.EndInit; calling EndInit again replaces Instance with this
			// object.
			Instance = this;
        }
    }
}
