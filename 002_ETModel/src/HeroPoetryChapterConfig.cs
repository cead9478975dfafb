namespace ETModel
{
	/// <summary>
	/// One poetry hero (Id from 1): UnlockLevel[chapter - 1] is the TotalPassLevel its chapter needs.
	/// </summary>
	public class HeroPoetryChapterConfig : IConfig
	{
		public int[] UnlockLevel => QueryIntArrayS("UnlockLevel");
	}

	[ConfigAttribute(-1073741568)]
	public class HeroPoetryChapterConfigCategory : ACategory<HeroPoetryChapterConfig>
	{
		public static HeroPoetryChapterConfigCategory Instance;

		/// <summary>
		/// The last hero id.
		/// </summary>
		public int MaxId { get; private set; }

		public override Type ConfigType => typeof(HeroPoetryChapterConfig);

		public override string ConfigFile => "HeroPoetryChapterConfig";

		protected override void OnInitialized()
		{
			MaxId = dict.Count == 0 ? 0 : dict.Keys.Max();
		}

		public override void EndInit()
		{
			base.EndInit();
			Instance = this;
		}
	}
}
