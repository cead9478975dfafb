namespace ETModel
{
	/// <summary>
	/// One zodiac sign: Id is the sign, ItemId the item its levels cost, SteleItemId the item its
	/// stele levels cost.
	/// </summary>
	public class ZodiacConfig : IConfig
	{
		public int ItemId => QueryInt("ItemId");

		public int SteleItemId => QueryInt("SteleItemId");
	}

	[ConfigAttribute(-1073741568)]
	public class ZodiacConfigCategory : ACategory<ZodiacConfig>
	{
		public static ZodiacConfigCategory Instance;

		public override Type ConfigType => typeof(ZodiacConfig);

		public override string ConfigFile => "ZodiacConfig";

		public override void EndInit()
		{
			base.EndInit();
			Instance = this;
		}
	}

	/// <summary>
	/// One level of a sign or its stele: Id is the level, Cost the sign's item it takes to reach
	/// it, SteleCost the stele item it takes for the stele to reach it. The last row is the top.
	/// </summary>
	public class ZodiacLevelConfig : IConfig
	{
		public int Cost => QueryInt("Cost");

		public int SteleCost => QueryInt("SteleCost");
	}

	[ConfigAttribute(-1073741568)]
	public class ZodiacLevelConfigCategory : ACategory<ZodiacLevelConfig>
	{
		public static ZodiacLevelConfigCategory Instance;

		public override Type ConfigType => typeof(ZodiacLevelConfig);

		public override string ConfigFile => "ZodiacLevelConfig";

		public override void EndInit()
		{
			base.EndInit();
			Instance = this;
		}
	}
}
