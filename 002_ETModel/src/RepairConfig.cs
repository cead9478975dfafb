namespace ETModel
{
	/// <summary>
	/// A resonance dust (共鸣结晶) drop: ItemNum of item 1013 once the main stage reaches LevelNeed levels.
	/// </summary>
	public class ResonanceDustConfig : IConfig
	{
		public int LevelNeed => QueryInt("LevelNeed");

		public int ItemNum => QueryInt("ItemNum");
	}

	[ConfigAttribute(-1073741568)]
	public class ResonanceDustConfigCategory : ACategory<ResonanceDustConfig>
	{
		public static ResonanceDustConfigCategory Instance;

		public override Type ConfigType => typeof(ResonanceDustConfig);

		public override string ConfigFile => "ResonanceDustConfig";

		public override void EndInit() => Instance = this;
	}

	public class AdventureAttr
	{
		public string Attr;
		public int Value;
	}

	/// <summary>
	/// A charge level (Id): the attributes it gives, Attrs [{Attr, Value}].
	/// </summary>
	public class AdventureConfig : IConfig
	{
		public List<AdventureAttr> GetAttrs() => QueryDataList("Attrs")?.Select(a => new AdventureAttr { Attr = a.QueryString("Attr"), Value = a.QueryInt("Value") }).ToList();
	}

	[ConfigAttribute(-1073741568)]
	public class AdventureConfigCategory : ACategory<AdventureConfig>
	{
		public static AdventureConfigCategory Instance;

		public override Type ConfigType => typeof(AdventureConfig);

		public override string ConfigFile => "AdventureConfig";

		public override void EndInit() => Instance = this;
	}

	/// <summary>
	/// A repair's mail (Id = the repair key): Title, Content and the BonusIdN/BonusNumN attached;
	/// with a UnitId only roles owning that unit get it.
	/// </summary>
	public class RepairConfig : IConfig
	{
		public string Title => QueryString("Title");

		public string Content => QueryString("Content");

		public int UnitId => QueryInt("UnitId");

		public RepairConfig()
		{
			m_HasBonus = true;
		}
	}

	[ConfigAttribute(-1073741568)]
	public class RepairConfigCategory : ACategory<RepairConfig>
	{
		public static RepairConfigCategory Instance;

		public override Type ConfigType => typeof(RepairConfig);

		public override string ConfigFile => "RepairConfig";

		public override void EndInit() => Instance = this;
	}
}
