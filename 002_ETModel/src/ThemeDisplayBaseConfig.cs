namespace ETModel
{
	/// <summary>
	/// A reward row of a display activity; a row with a Dress is a skin trial of the unit UnitId,
	/// fought on the chapter Cond (a ThemeDisplayBaseChapterConfig).
	/// </summary>
	public class ThemeDisplayBaseConfig : ThemeConfig
	{
		public int Dress => QueryInt("Dress");

		public int UnitId => QueryInt("UnitId");
	}

	[ConfigAttribute(-1073741568)]
	public class ThemeDisplayBaseConfigCategory : ThemeConfigCategory
	{
		public override Type ConfigType => typeof(ThemeDisplayBaseConfig);

		public override string ConfigFile => "Theme/ThemeDisplayBaseConfig";
	}

	/// <summary>
	/// A battle of a display activity: the Self and Enemy sides and the Map.
	/// </summary>
	public class ThemeDisplayBaseChapterConfig : IConfig
	{
		public int Self => QueryInt("Self");

		public int Enemy => QueryInt("Enemy");

		public int Map => QueryInt("Map");
	}

	[ConfigAttribute(-1073741568)]
	public class ThemeDisplayBaseChapterConfigCategory : ACategory<ThemeDisplayBaseChapterConfig>
	{
		public override Type ConfigType => typeof(ThemeDisplayBaseChapterConfig);

		public override string ConfigFile => "Theme/ThemeDisplayBaseChapterConfig";

		public ThemeDisplayBaseChapterConfig GetConfig(int id) => Get(id);
	}
}
