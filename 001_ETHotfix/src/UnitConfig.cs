/*
 * Reads unit kinds from the UnitConfig table. Each UnitConfig property reads its field of the row
 * on every access, some with a default when the field is missing, and UnitConfigCategory gives
 * access to the loaded rows through a static Instance.
 */
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// A unit kind: Attrs {Atn, Int, Hp, Toughness, Control, CritDamage}, Speed, Range and
	/// AtkInterval (seconds; none: it doesn't attack), Skills and Buffs (ids), Power.
	/// </summary>
	public class UnitConfig : IConfig
	{
		public string Name => QueryString("Name");
		/// <summary>
		/// A missing or unknown name falls back to Soldier, so IsHero is false for it.
		/// </summary>
		public UnitType UnitType => Enum.TryParse(QueryString("UnitType"), out UnitType t) ? t : UnitType.Soldier;
		public bool IsHero => UnitType == UnitType.Hero;
		public bool IsBoss => QueryBoolean("IsBoss");
		public DData Attrs => QueryData("Attrs") ?? new DData();
		public Fix64 Speed => QueryDouble("Speed");
		public Fix64 Range => QueryDouble("Range");
		public Fix64 AtkInterval => QueryDouble("AtkInterval");
		/// <summary>
		/// Any value other than exactly "Magic", a missing one included, counts as Physics.
		/// </summary>
		public AtkType AtkType => QueryString("AtkType") == "Magic" ? AtkType.Magic : AtkType.Physics;
		public int UnitJob => QueryInt("UnitJob");
		public int Site => QueryInt("Site");
		public int[] Skills => QueryIntArrayS("Skills") ?? new int[0];
		public int[] Buffs => QueryIntArrayS("Buffs") ?? new int[0];
		public long Power => QueryLong("Power");
		public Fix64 BodyWidth => QueryDouble("BodyWidth");
		public Fix64 Height => QueryDouble("Height");
		public bool CantRelive => QueryBoolean("CantRelive");
	}

	[Config(-1)]
	public class UnitConfigCategory : ACategory<UnitConfig>
	{
		public static UnitConfigCategory Instance;
		public override Type ConfigType => typeof(UnitConfig);
		public override string ConfigFile => "UnitConfig";

		public override void EndInit()
		{
			// Instance is set only when loading ends, so it is null before that.
			Instance = this;
		}
	}
}
