namespace ETModel
{
	/// <summary>
	/// One world tree level: Id is the level, Cost the item 1166 it takes to reach it, Power the
	/// power it adds.
	/// </summary>
	public class WorldTreeConfig : IConfig
	{
		public int Cost => QueryInt("Cost");

		public int Power => QueryInt("Power");
	}

	[ConfigAttribute(-1073741568)]
	public class WorldTreeConfigCategory : ACategory<WorldTreeConfig>
	{
		public static WorldTreeConfigCategory Instance;

		public override Type ConfigType => typeof(WorldTreeConfig);

		public override string ConfigFile => "WorldTreeConfig";

		public override void EndInit()
		{
			base.EndInit();
			Instance = this;
		}
	}

	/// <summary>
	/// The role's attributes that come from what it has grown.
	/// </summary>
	public class CultivateData
	{
		private readonly Role role;

		public long WorldTreePower { get; private set; }

		public CultivateData(Role role)
		{
			this.role = role;
		}

		/// <summary>
		/// The power of every world tree level up to the role's.
		/// </summary>
		public void RefreshWorldTreeAttr()
		{
			WorldTreePower = 0;
			for (int level = 1; level <= role.Profile.WorldTreeLevel; level++)
			{
				WorldTreePower += WorldTreeConfigCategory.Instance?.Get(level)?.Power ?? 0;
			}
		}
	}
}
