/*
 * Declares the guild-rank reward category as a RankGroupBonusConfigCategory over
 * WandengLegionRankConfig rows. It is read from "Theme/WandengLegionRankConfig" and published as
 * the static Instance after base EndInit.
 */
using System;
using System.Runtime.CompilerServices;
using MongoDB.Bson.Serialization.Attributes;
using ETModel;

namespace ETHotfix
{
    [ConfigAttribute(1073742080)]
    /// <summary>
    /// 万灯摇曳 - 公会排行奖励配置
    /// 编辑器路径: Config\Editor\WandengLegionRank.xlsx
    /// </summary>
	public class WandengLegionRankConfigCategory : RankGroupBonusConfigCategory
	{
	    public static WandengLegionRankConfigCategory Instance;

		public override Type ConfigType { get { return typeof(WandengLegionRankConfig); } }

		public override string ConfigFile { get { return "Theme/WandengLegionRankConfig"; } }

		public override void EndInit()
		{
			base.EndInit();
			// Assigned after base.EndInit; a repeated EndInit overwrites it with the latest
			// category.
			Instance = this;
        }
    }
}
