namespace ETModel
{
	public enum eLode
	{
		Gold = 1,
		UnitExp,
		EmblemCoin,
		HeroDust,
	}

	public partial class Role
	{
		public RoleLodes Lodes;
	}

	/// <summary>
	/// A lode (矿脉) of the role, saved under its eLode id: {lv: level}.
	/// </summary>
	public class LodeEns : AGameplayEntity
	{
		public int ID => int.Parse(m_Index);

		public int Level
		{
			get => GetInt("lv");
			set => SetInt("lv", value);
		}

		public LodeEns(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
		{
		}
	}

	/// <summary>
	/// The role's lodes by id, the hash {guid}:lodes.
	/// </summary>
	public class RoleLodes : AGameplayContainer
	{
		public override string DataKey => Role.SaveKey.Lodes;

		public RoleLodes(Role role, DData db) : base(role, db)
		{
		}

		protected override DEntity DefaultCreateChildEntity(string index, bool isDirty, DData entityDB) => new LodeEns(this, index, entityDB, isDirty);
	}

	/// <summary>
	/// One level of a lode; Id is the level.
	/// </summary>
	public class LodeConfig : IConfig
	{
	}

	/// <summary>
	/// The levels of one kind of lode.
	/// </summary>
	public abstract class LodeConfigCategory : ACategory<LodeConfig>
	{
		public override Type ConfigType => typeof(LodeConfig);

		public int MaxLevel => dict.Keys.DefaultIfEmpty().Max();
	}

	[ConfigAttribute(-1073741568)]
	public class LodeGoldConfigCategory : LodeConfigCategory
	{
		public static LodeGoldConfigCategory Instance;

		public override string ConfigFile => "LodeGoldConfig";

		public override void EndInit() => Instance = this;
	}

	[ConfigAttribute(-1073741568)]
	public class LodeUnitExpConfigCategory : LodeConfigCategory
	{
		public static LodeUnitExpConfigCategory Instance;

		public override string ConfigFile => "LodeUnitExpConfig";

		public override void EndInit() => Instance = this;
	}

	[ConfigAttribute(-1073741568)]
	public class LodeEmblemCoinConfigCategory : LodeConfigCategory
	{
		public static LodeEmblemCoinConfigCategory Instance;

		public override string ConfigFile => "LodeEmblemCoinConfig";

		public override void EndInit() => Instance = this;
	}

	[ConfigAttribute(-1073741568)]
	public class LodeHeroDustConfigCategory : LodeConfigCategory
	{
		public static LodeHeroDustConfigCategory Instance;

		public override string ConfigFile => "LodeHeroDustConfig";

		public override void EndInit() => Instance = this;
	}
}
