namespace ETModel
{
	/// <summary>
	/// The main stage's chapters and levels (ChapterConfig).
	/// </summary>
	public class LevelHelper : SingleComponent<LevelHelper>
	{
		/// <summary>
		/// The levels before the chapter's level, and with includeCurrent the level itself: every
		/// level of the chapters before, then the levels of this one.
		/// </summary>
		public int GetTotalLevelCount(int chapter, int level, bool includeCurrent)
		{
			int count = ChapterConfigCategory.Instance.Values.Where(c => c.Id < chapter).Sum(c => c.Levels);
			return count + (includeCurrent ? level : level - 1);
		}
	}

	/// <summary>
	/// A main-stage chapter (Id) and its number of Levels.
	/// </summary>
	public class ChapterConfig : IConfig
	{
		public int Levels => QueryInt("Levels");
	}

	[ConfigAttribute(-1073741568)]
	public class ChapterConfigCategory : ACategory<ChapterConfig>
	{
		public static ChapterConfigCategory Instance;

		public override Type ConfigType => typeof(ChapterConfig);

		public override string ConfigFile => "ChapterConfig";

		public override void EndInit() => Instance = this;
	}
}
