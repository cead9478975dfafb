/*
 * Indexes hero poetry level configs by MaxId and ChapterId, and answers a player's progress
 * queries from the HeroPoetryInfo clearance bits. OnInitialized builds the two-level index from
 * dict, and EndInit publishes the category through Instance, which stays null until then. A
 * chapter counts as done when its last listed level is cleared, and a hero counts as done when its
 * last chapter is done. Unlocking checks back to the previous chapter, or to the previous hero's
 * last chapter. Each HeroPoetryLevelConfig reads its columns lazily on first property access.
 */
using System;
using System.Collections.Generic;
using ETModel;
namespace ETHotfix
{
	[ConfigAttribute(-1073741568)]
	public class HeroPoetryLevelConfigCategory : ACategory<HeroPoetryLevelConfig>
	{
		/// <summary>
		/// Maps MaxId to ChapterId to the levels of that chapter.
		/// </summary>
		private Dictionary<int, Dictionary<int, List<HeroPoetryLevelConfig>>> m_Dictionary;
		
		public static HeroPoetryLevelConfigCategory Instance;

        protected override void OnInitialized()
		{
			base.OnInitialized();
            m_Dictionary = new Dictionary<int, Dictionary<int, List<HeroPoetryLevelConfig>>>();
            // Levels are appended in the order dict.Foreach visits them. Later methods treat the
            // last entry of each list as the chapter's final level, so this order must put that
            // level last.
            dict.Foreach((key, value) =>
            {
                if (!m_Dictionary.ContainsKey(value.MaxId))
                {
                    m_Dictionary.Add(value.MaxId, new Dictionary<int, List<HeroPoetryLevelConfig>>());
                }

                Dictionary<int, List<HeroPoetryLevelConfig>> values = m_Dictionary[value.MaxId];
                if (!values.ContainsKey(value.ChapterId))
                {
                    values.Add(value.ChapterId, new List<HeroPoetryLevelConfig>());
                }
                values[value.ChapterId].Add(value);
			});
		}

        /// <summary>
        /// Counts the distinct chapter ids, which callers then use as the last chapter number; this
        /// holds only while chapters are numbered 1..n. Unknown ids give 0.
        /// </summary>
        public int GetChapterNum(int id)
        {
            if (m_Dictionary.TryGetValue(id, out Dictionary<int, List<HeroPoetryLevelConfig>> configs))
            {
                return configs.Count;
            }

            return 0;
        }

        /// <summary>
        /// Never returns null: it returns the stored list itself when found, otherwise a new empty
        /// list.
        /// </summary>
        public List<HeroPoetryLevelConfig> GetConfigs(int id, int chapter)
        {
            if (m_Dictionary.TryGetValue(id, out Dictionary<int, List<HeroPoetryLevelConfig>> configs))
            {
                if (configs.TryGetValue(chapter, out List<HeroPoetryLevelConfig> chapterItems))
                {
                    return chapterItems;
                }
                return new List<HeroPoetryLevelConfig>();
            }

            return new List<HeroPoetryLevelConfig>();
        }

        public bool IsUnlock(Player player, int id, int chapter)
        {
            HeroPoetryChapterConfig heroPoetryChapterConfig = HeroPoetryChapterConfigCategory.Instance.Get(id);
            // UnlockLevel holds one threshold per chapter at index chapter-1, and any chapter
            // beyond the array is locked.
            if (heroPoetryChapterConfig == null || heroPoetryChapterConfig.UnlockLevel.Length <= chapter - 1)
            {
                return false;
            }

            if (player.TotalPassLevel < heroPoetryChapterConfig.UnlockLevel[chapter - 1])
            {
                return false;
            }

            // Chapter 1 of hero 1 needs only the pass-level threshold.
            if (id == 1)
            {
                if (chapter == 1)
                {
                    return true;
                }

                List<HeroPoetryLevelConfig> previousLevels = GetConfigs(id, chapter - 1);
                if (previousLevels.Count == 0)
                {
                    return false;
                }

                return player.HeroPoetryInfo.CheckClearanceBit(id, chapter - 1, previousLevels[previousLevels.Count - 1].LevelId);
            }
            else
            {
                if (chapter == 1)
                {
                    // Chapter 1 of a later hero needs the previous hero's final level cleared. For
                    // example, if hero 1 has 3 chapters, hero 2 chapter 1 checks the bit for hero
                    // 1, chapter 3, at its last LevelId.
                    int lastHeroChapterNum = GetChapterNum(id - 1);
                    List<HeroPoetryLevelConfig> previousHeroLevels = GetConfigs(id - 1, lastHeroChapterNum);
                    if (previousHeroLevels.Count == 0)
                    {
                        return false;
                    }

                    return player.HeroPoetryInfo.CheckClearanceBit(id - 1, lastHeroChapterNum, previousHeroLevels[previousHeroLevels.Count - 1].LevelId);
                }
                else
                {
                    // Later chapters need the final level of the chapter before them.
                    List<HeroPoetryLevelConfig> previousLevels = GetConfigs(id, chapter - 1);
                    if (previousLevels.Count == 0)
                    {
                        return false;
                    }

                    return player.HeroPoetryInfo.CheckClearanceBit(id, chapter - 1, previousLevels[previousLevels.Count - 1].LevelId);
                }
            }
        }

        public bool CheckChapterOver(Player player, int id, int chapter)
        {
            List<HeroPoetryLevelConfig> levels = GetConfigs(id, chapter);
            if (levels.Count == 0)
            {
                return false;
            }

            return player.HeroPoetryInfo.CheckClearanceBit(id, chapter, levels[levels.Count - 1].LevelId);
        }

        public bool CheckHeroBattleOver(Player player, int id)
        {
            // An unknown id has a chapter count of 0, so GetConfigs returns an empty list and the
            // result is false.
            int chapterNum = GetChapterNum(id);
            return CheckChapterOver(player, id, chapterNum);
        }

        /// <summary>
        /// Returns the first hero in 1..MaxId that is not finished, or 1 when every hero is
        /// finished.
        /// </summary>
        public int GetNewHeroId(Player player)
        {
            int maxId = HeroPoetryChapterConfigCategory.Instance.MaxId;
            for (int i = 1; i <= maxId; ++i)
            {
                if (!CheckHeroBattleOver(player, i))
                {
                    return i;
                }
            }

            return 1;
        }

        /// <summary>
        /// Runs the same search, but returns the last hero id when every hero is finished.
        /// </summary>
        public int GetNewHeroIdEx(Player player)
        {
            int maxId = HeroPoetryChapterConfigCategory.Instance.MaxId;
            for (int i = 1; i <= maxId; ++i)
            {
                if (!CheckHeroBattleOver(player, i))
                {
                    return i;
                }
            }

            return maxId;
        }

        /// <summary>
        /// Unlike IsUnlock, this ignores TotalPassLevel and checks only the previous hero's final
        /// chapter.
        /// </summary>
        public bool CheckHeroUnlock(Player player, int id)
        {
            if (id == 1)
            {
                return true;
            }
            int lastHeroChapterNum = GetChapterNum(id - 1);
            return CheckChapterOver(player, id - 1, lastHeroChapterNum);
        }

        /// <summary>
        /// level is a 1-based position in the chapter's list, not a LevelId, and an out-of-range
        /// position yields map 1.
        /// </summary>
        public int GetMap(Player player, int id, int chapter, int level)
        {
            List<HeroPoetryLevelConfig> levels = GetConfigs(id, chapter);
            if (levels == null || level < 1 || level > levels.Count)
            {
                return 1;
            }
            return levels[level - 1].Map;
        }

        public override Type ConfigType
		{
			get
			{
				return typeof(HeroPoetryLevelConfig);
			}
		}
		public override string ConfigFile
		{
			get
			{
				return "HeroPoetryLevelConfig";
			}
		}
        /// <summary>
        /// Instance is assigned only after base.EndInit finishes.
        /// </summary>
        public override void EndInit()
		{
            base.EndInit();
            Instance = this;
		}
		public HeroPoetryLevelConfigCategory() : base()
		{

		}
	}
	/// <summary>
	/// Each getter calls Initialize first, so the columns are read from the row data on first
	/// access.
	/// </summary>
	public class HeroPoetryLevelConfig: IConfig
	{
		protected int m_MaxId;
		public int MaxId
		{
			get
			{
				Initialize();
				return m_MaxId;
			}
			protected set
			{
				m_MaxId = value;
			}
		}
		protected int m_ChapterId;
		public int ChapterId
		{
			get
			{
				Initialize();
				return m_ChapterId;
			}
			protected set
			{
				m_ChapterId = value;
			}
		}
		protected int m_LevelId;
		public int LevelId
		{
			get
			{
				Initialize();
				return m_LevelId;
			}
			protected set
			{
				m_LevelId = value;
			}
		}
		protected int m_BattleId;
		public int BattleId
		{
			get
			{
				Initialize();
				return m_BattleId;
			}
			protected set
			{
				m_BattleId = value;
			}
		}
		protected int m_PlotId1;
		public int PlotId1
		{
			get
			{
				Initialize();
				return m_PlotId1;
			}
			protected set
			{
				m_PlotId1 = value;
			}
		}
		protected int m_PlotId2;
		public int PlotId2
		{
			get
			{
				Initialize();
				return m_PlotId2;
			}
			protected set
			{
				m_PlotId2 = value;
			}
		}
		protected int m_Map;
		public int Map
		{
			get
			{
				Initialize();
				return m_Map;
			}
			protected set
			{
				m_Map = value;
			}
		}
		protected int m_BonusId1;
		public int BonusId1
		{
			get
			{
				Initialize();
				return m_BonusId1;
			}
			protected set
			{
				m_BonusId1 = value;
			}
		}
		protected int m_BonusNum1;
		public int BonusNum1
		{
			get
			{
				Initialize();
				return m_BonusNum1;
			}
			protected set
			{
				m_BonusNum1 = value;
			}
		}
		protected int m_BonusId2;
		public int BonusId2
		{
			get
			{
				Initialize();
				return m_BonusId2;
			}
			protected set
			{
				m_BonusId2 = value;
			}
		}
		protected int m_BonusNum2;
		public int BonusNum2
		{
			get
			{
				Initialize();
				return m_BonusNum2;
			}
			protected set
			{
				m_BonusNum2 = value;
			}
		}

	    /// <summary>
	    /// The first level of chapter 1 can be fought only while its own bit is clear. Every other
	    /// level needs only its predecessor's bit, which assumes LevelId values within a chapter
	    /// are consecutive. A chapter's first level checks only the previous chapter's last level
	    /// within the same MaxId.
	    /// </summary>
	    public bool IsCanBattle(Player player)
        {
            if (LevelId == 1)
            {
                if (ChapterId == 1)
                {
                    return !player.HeroPoetryInfo.CheckClearanceBit(MaxId, ChapterId, LevelId);
                }
                else
                {
                    List<HeroPoetryLevelConfig> previousLevels = HeroPoetryLevelConfigCategory.Instance.GetConfigs(MaxId, ChapterId - 1);
                    if (previousLevels.Count == 0)
                    {
                        return false;
                    }

                    return player.HeroPoetryInfo.CheckClearanceBit(MaxId, ChapterId - 1, previousLevels[previousLevels.Count - 1].LevelId);
                }
            }

            return player.HeroPoetryInfo.CheckClearanceBit(MaxId, ChapterId, LevelId - 1);
        }

        public HeroPoetryLevelConfig()
		{
			this.m_HasBonus = true;

		}

		/// <summary>
		/// Returns early once m_Initialized is set, so repeated getter calls do not query the row
		/// again.
		/// </summary>
		public override bool Initialize()
		{
			if (m_Initialized) {return false;}
			this.m_MaxId = this.QueryInt("MaxId");
			this.m_ChapterId = this.QueryInt("ChapterId");
			this.m_LevelId = this.QueryInt("LevelId");
			this.m_BattleId = this.QueryInt("BattleId");
			this.m_PlotId1 = this.QueryInt("PlotId1");
			this.m_PlotId2 = this.QueryInt("PlotId2");
			this.m_Map = this.QueryInt("Map");
			this.m_BonusId1 = this.QueryInt("BonusId1");
			this.m_BonusNum1 = this.QueryInt("BonusNum1");
			this.m_BonusId2 = this.QueryInt("BonusId2");
			this.m_BonusNum2 = this.QueryInt("BonusNum2");
			return base.Initialize();
		}
	}
}
