namespace ETModel
{
	/// <summary>
	/// 跨服天梯 rewards (BonusId/BonusNum pairs) by Type: 1 daily, paid by the row with the lowest
	/// Rank not below the settled rank; 2 reach, paid once when the best rank reaches Rank; 3
	/// worship, paid for each of Times worships a day; 4 一骑当先 sweep, by the settled rank as 1.
	/// </summary>
	public class ZoneDanRewardConfig : IConfig
	{
		public int Type => QueryInt("Type");

		public int Rank => QueryInt("Rank");

		public int Times => QueryInt("Times");

		public ZoneDanRewardConfig()
		{
			m_HasBonus = true;
		}
	}

	[ConfigAttribute(-1073741568)]
	public class ZoneDanRewardConfigCategory : ACategory<ZoneDanRewardConfig>
	{
		public static ZoneDanRewardConfigCategory Instance;

		public override Type ConfigType => typeof(ZoneDanRewardConfig);

		public override string ConfigFile => "ZoneDanRewardConfig";

		public IEnumerable<ZoneDanRewardConfig> GetRows(int type) => Values.Where(c => c.Type == type);

		/// <summary>
		/// The row of type with the lowest Rank not below rank.
		/// </summary>
		public ZoneDanRewardConfig GetByRank(int type, int rank) => GetRows(type).Where(c => c.Rank >= rank).MinBy(c => c.Rank);

		public override void EndInit()
		{
			base.EndInit();
			Instance = this;
		}
	}
}
