using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// A buff kind: BuffType and TriggerType by name, Value, LastTime and DelayTime (seconds),
	/// Prob (0-100), MaxCount and OnceCount (stacks), Area, DamagePercent, SonBuff (an id), and
	/// Other: the flags and options of its instances.
	/// </summary>
	public class UnitBuffConfig : IConfig
	{
		public BuffType BuffType => Enum.Parse<BuffType>(QueryString("BuffType"));
		public MethodTriggerType TriggerType => Enum.TryParse(QueryString("TriggerType"), out MethodTriggerType t) ? t : MethodTriggerType.None;
		public int Icon => QueryInt("Icon");
		public int Attr => QueryInt("Attr");
		public int ValueUB => QueryInt("ValueUB");
		public DData Other => QueryData("Other") ?? new DData();
	}

	[Config(-1)]
	public class UnitBuffConfigCategory : ACategory<UnitBuffConfig>
	{
		public static UnitBuffConfigCategory Instance;
		public override Type ConfigType => typeof(UnitBuffConfig);
		public override string ConfigFile => "UnitBuffConfig";

		public override void EndInit()
		{
			Instance = this;
		}
	}
}
