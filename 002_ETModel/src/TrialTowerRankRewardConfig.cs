namespace ETModel
{
	/// <summary>
	/// The rewards of a storey's first-arrival board: RankBonus{n} mailed to the n-th arrival (from
	/// 1), ServerBonus for every player once the board is full; each a list of item id, amount pairs.
	/// </summary>
	public class TrialTowerRankRewardConfig : IConfig
	{
		public bool IsSingle => QueryBoolean("IsSingle");

		public int Storey => QueryInt("Storey");

		/// <summary>
		/// Null when the reward is not configured.
		/// </summary>
		public List<BonusInfo> GetRankBonusInfoByKey(bool serverWide, int rankIndex)
		{
			int[] pairs = QueryIntArrayS(serverWide ? "ServerBonus" : "RankBonus" + rankIndex);
			if (pairs == null)
			{
				return null;
			}
			var bonus = new List<BonusInfo>();
			for (int i = 0; i + 1 < pairs.Length; i += 2)
			{
				bonus.Add(new BonusInfo { ClassId = pairs[i], Amount = pairs[i + 1] });
			}
			return bonus;
		}
	}

	[ConfigAttribute(-1073741568)]
	public class TrialTowerRankRewardConfigCategory : ACategory<TrialTowerRankRewardConfig>
	{
		public static TrialTowerRankRewardConfigCategory Instance;

		public override Type ConfigType => typeof(TrialTowerRankRewardConfig);

		public override string ConfigFile => "TrialTowerRankRewardConfig";

		public TrialTowerRankRewardConfig GetConfig(bool single, int storey) => Values.FirstOrDefault(c => c.IsSingle == single && c.Storey == storey);

		public override void EndInit()
		{
			base.EndInit();
			Instance = this;
		}
	}
}
