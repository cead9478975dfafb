namespace ETModel
{
	/// <summary>
	/// One trial tower storey of a mode: its stage rewards (BonusId/BonusNum pairs, one per entry of
	/// CommonConfig.TrialTowerStageRewardIndex), the item 1142 paid daily for each wave, and the
	/// enemy unit of each wave.
	/// </summary>
	public class TrialTowerRewardConfig : IConfig
	{
		public bool IsSingle => QueryBoolean("IsSingle");

		public int Storey => QueryInt("Storey");

		public int[] DaliyRewardNum => QueryIntArrayS("DaliyRewardNum");

		public int[] Enemy => QueryIntArrayS("Enemy");

		public TrialTowerRewardConfig()
		{
			m_HasBonus = true;
		}
	}

	[ConfigAttribute(-1073741568)]
	public class TrialTowerRewardConfigCategory : ACategory<TrialTowerRewardConfig>
	{
		public static TrialTowerRewardConfigCategory Instance;

		private Dictionary<bool, List<TrialTowerRewardConfig>> groups;

		public override Type ConfigType => typeof(TrialTowerRewardConfig);

		public override string ConfigFile => "TrialTowerRewardConfig";

		protected override void OnInitialized()
		{
			groups = Values.GroupBy(c => c.IsSingle).ToDictionary(g => g.Key, g => g.OrderBy(c => c.Storey).ToList());
		}

		public TrialTowerRewardConfig GetConfig(bool single, int storey) => GetGroup(single).Find(c => c.Storey == storey);

		/// <summary>
		/// The storeys of a mode ordered by storey.
		/// </summary>
		public List<TrialTowerRewardConfig> GetGroup(bool single) => groups.TryGetValue(single, out var group) ? group : new List<TrialTowerRewardConfig>();

		public override void EndInit()
		{
			base.EndInit();
			Instance = this;
		}
	}
}
