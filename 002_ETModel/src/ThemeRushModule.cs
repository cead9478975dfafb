namespace ETModel
{
	/// <summary>
	/// The server-wide progress of each Rush activity run, kept in the Redis hash
	/// "ThemeRush:{DistId}". SyncDirties holds the runs whose progress the online roles have not
	/// been told yet.
	/// </summary>
	public class ThemeRushModule : ZoneThemeModule<ThemeRushData>
	{
		public override string Name => "ThemeRush:" + App.DistId;

		public List<ThemeRushData> SyncDirties { get; } = new List<ThemeRushData>();

		protected override ThemeRushData Create(string key, DData data, bool markAsDirty)
		{
			return new ThemeRushData(this, key, data, markAsDirty);
		}
	}

	public class ThemeRushData : ThemeModuleData
	{
		private readonly ThemeRushModule module;

		public int ProgValue
		{
			get => GetInt("prog");
			set
			{
				Set("prog", value);
				if (!module.SyncDirties.Contains(this))
				{
					module.SyncDirties.Add(this);
				}
			}
		}

		public ThemeRushData(ThemeRushModule module, string index, DData data, bool markAsDirty) : base(index, data, markAsDirty)
		{
			this.module = module;
		}
	}
}
