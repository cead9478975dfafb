namespace ETModel
{
	/// <summary>
	/// An item (Id) that bonuses may give.
	/// </summary>
	public class ItemConfig : IConfig
	{
		public string Name => QueryString("Name");
	}

	[ConfigAttribute(-1073741568)]
	public class ItemConfigCategory : ACategory<ItemConfig>
	{
		public static ItemConfigCategory Instance;

		public override Type ConfigType => typeof(ItemConfig);

		public override string ConfigFile => "ItemConfig";

		public override void EndInit() => Instance = this;
	}
}
