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

		/// <summary>
		/// The level of the chapter (LevelConfig Chapter and Level), null when none.
		/// </summary>
		public LevelConfig GetLevel(int chapter, int level) => LevelConfigCategory.Instance.Values.FirstOrDefault(l => l.Chapter == chapter && l.Level == level);

		public LevelDetailConfig GetDetail(int chapter, int detailId) => LevelDetailConfigCategory.Instance.Get(detailId);

		/// <summary>
		/// The level's enemies as a team record: each unit detail in its slot (Num); the rule slot
		/// 202 holds no unit.
		/// </summary>
		public DData GetLevelTeam(LevelConfig level)
		{
			var slots = new List<DData>();
			foreach (int id in level.Detail ?? Array.Empty<int>())
			{
				LevelDetailConfig detail = GetDetail(level.Chapter, id);
				if (detail != null && !detail.IsTeam && detail.Num != 202)
				{
					slots.Add(new DData("Slot", detail.Num, "UnitId", detail.UnitID));
				}
			}
			return new DData("Name", "", "ActorId", 0L, "IsRobot", true, "team", new DData("Shape", 3, "TeamType", 0, "SlotInfos", slots));
		}
	}

	/// <summary>
	/// A level (Level) of a chapter (Chapter) and its details (Detail, LevelDetailConfig ids).
	/// </summary>
	public class LevelConfig : IConfig
	{
		public int Chapter => QueryInt("Chapter");

		public int Level => QueryInt("Level");

		public int[] Detail => QueryIntArrayS("Detail");
	}

	[ConfigAttribute(-1073741568)]
	public class LevelConfigCategory : ACategory<LevelConfig>
	{
		public static LevelConfigCategory Instance;

		public override Type ConfigType => typeof(LevelConfig);

		public override string ConfigFile => "LevelConfig";

		public override void EndInit() => Instance = this;
	}

	/// <summary>
	/// One entry of a level: Num units of UnitID in wave Wave, or with IsTeam a team; a Num above
	/// 100 is the slot the unit stands in.
	/// </summary>
	public class LevelDetailConfig : IConfig
	{
		public bool IsTeam => QueryBoolean("IsTeam");

		public int Wave => QueryInt("Wave");

		public int Num => QueryInt("Num");

		public int UnitID => QueryInt("UnitID");
	}

	[ConfigAttribute(-1073741568)]
	public class LevelDetailConfigCategory : ACategory<LevelDetailConfig>
	{
		public static LevelDetailConfigCategory Instance;

		public override Type ConfigType => typeof(LevelDetailConfig);

		public override string ConfigFile => "LevelDetailConfig";

		public override void EndInit() => Instance = this;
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
