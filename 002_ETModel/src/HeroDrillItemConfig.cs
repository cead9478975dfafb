namespace ETModel
{
	/// <summary>
	/// The hero drill of a display activity (Id = activity id): Enabled, and the Group of heroes it shows.
	/// </summary>
	public class HeroDrillActivityConfig : IConfig
	{
		public bool Enabled => QueryBoolean("Enabled");

		public int Group => QueryInt("Group");
	}

	[ConfigAttribute(-1073741568)]
	public class HeroDrillActivityConfigCategory : ACategory<HeroDrillActivityConfig>
	{
		public static HeroDrillActivityConfigCategory Instance;

		public override Type ConfigType => typeof(HeroDrillActivityConfig);

		public override string ConfigFile => "Theme/HeroDrillActivityConfig";

		public override void EndInit() => Instance = this;
	}

	/// <summary>
	/// A hero of a drill group: the unit (HeroId), its place (Sort) and the bonus for viewing all its items.
	/// </summary>
	public class HeroDrillHeroConfig : IConfig
	{
		public int HeroId => QueryInt("HeroId");

		public int Group => QueryInt("Group");

		public int Sort => QueryInt("Sort");

		public int BonusId1 => QueryInt("BonusId1");

		public int BonusNum1 => QueryInt("BonusNum1");

		public HeroDrillHeroConfig()
		{
			m_HasBonus = true;
		}
	}

	[ConfigAttribute(-1073741568)]
	public class HeroDrillHeroConfigCategory : ACategory<HeroDrillHeroConfig>
	{
		public static HeroDrillHeroConfigCategory Instance;

		public override Type ConfigType => typeof(HeroDrillHeroConfig);

		public override string ConfigFile => "Theme/HeroDrillHeroConfig";

		public override void EndInit() => Instance = this;
	}

	/// <summary>
	/// One drill of a hero (Hero = HeroDrillHeroConfig id), shown as a replay battle: levels, map,
	/// seed, Duration seconds played from PlaybackStartTime, and the presentation rules of each side.
	/// </summary>
	public class HeroDrillItemConfig : IConfig
	{
		public int Hero => QueryInt("Hero");

		public int Order => QueryInt("Order");

		public int SelfLevel => QueryInt("SelfLevel");

		public int EnemyLevel => QueryInt("EnemyLevel");

		public int HolyLevel => QueryInt("HolyLevel");

		public int Map => QueryInt("Map");

		public int Seed => QueryInt("Seed");

		public int Duration => QueryInt("Duration");

		public int PlaybackStartTime => QueryInt("PlaybackStartTime");

		public string Name => QueryString("Name");

		public string Desc => QueryString("Desc");

		public string Icon => QueryString("Icon");

		public DData[] SelfRules => QueryDataList("SelfRules")?.ToArray();

		public DData[] EnemyRules => QueryDataList("EnemyRules")?.ToArray();
	}

	[ConfigAttribute(-1073741568)]
	public class HeroDrillItemConfigCategory : ACategory<HeroDrillItemConfig>
	{
		public static HeroDrillItemConfigCategory Instance;

		public override Type ConfigType => typeof(HeroDrillItemConfig);

		public override string ConfigFile => "Theme/HeroDrillItemConfig";

		public override void EndInit() => Instance = this;
	}
}
