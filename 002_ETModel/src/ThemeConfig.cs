namespace ETModel
{
	/// <summary>
	/// One row of an activity's reward table, found by No: the theme's progress must reach Cond;
	/// a shop row costs CostItems x CostNums. Its bonus is the BonusIdN/BonusNumN columns.
	/// </summary>
	public class ThemeConfig : IConfig
	{
		public virtual int No { get; protected set; }

		public virtual int Cond { get; protected set; }

		public virtual int[] CostItems { get; protected set; }

		public virtual int[] CostNums { get; protected set; }

		public virtual int Loops { get; protected set; }

		public virtual int Worth { get; protected set; }

		public virtual int Reset { get; protected set; }

		public virtual string Icon { get; protected set; }

		public ThemeConfig()
		{
			m_HasBonus = true;
		}

		public override bool Initialize()
		{
			if (m_Initialized)
			{
				return false;
			}
			No = QueryInt("No");
			Cond = QueryInt("Cond");
			CostItems = QueryIntArrayS("CostItems");
			CostNums = QueryIntArrayS("CostNums");
			Loops = QueryInt("Loops");
			Worth = QueryInt("Worth");
			Reset = QueryInt("Reset");
			Icon = QueryString("Icon");
			return base.Initialize();
		}

		/// <summary>
		/// These tables have no extra bonus columns: the basic and the final bonus are both the
		/// row's bonus.
		/// </summary>
		public List<BonusInfo> GetBasicBonusInfo() => GetBonusInfos();

		public List<BonusInfo> GetFinalBonusInfos() => GetBonusInfos();
	}

	/// <summary>
	/// An activity's reward table; Configs holds its rows by No.
	/// </summary>
	public abstract class ThemeConfigCategory : ACategory<ThemeConfig>
	{
		public Dictionary<int, ThemeConfig> Configs { get; } = new Dictionary<int, ThemeConfig>();

		public override Type ConfigType => typeof(ThemeConfig);

		protected override void OnInitialized()
		{
			foreach (ThemeConfig config in Values)
			{
				config.Initialize();
				Configs[config.No] = config;
			}
		}
	}

	/// <summary>
	/// One task of an activity: progress of task type TaskId (a ThemeTaskPoolConfig row),
	/// qualified by TaskArg, must reach Cond. Reset 1 is a daily task; Group orders tasks that
	/// open day by day.
	/// </summary>
	public class ThemeTaskConfig : IConfig
	{
		public virtual int Group { get; protected set; }

		public virtual int TaskId { get; protected set; }

		public virtual int Cond { get; protected set; }

		public virtual int Reset { get; protected set; }

		public int TaskArg => QueryInt("TaskArg");

		public bool IsFree => QueryBoolean("IsFree");

		public ThemeTaskPoolConfig Task => ThemeTaskPoolConfigCategory.Instance?.Get(TaskId);

		public ThemeTaskConfig()
		{
			m_HasBonus = true;
		}

		public override bool Initialize()
		{
			if (m_Initialized)
			{
				return false;
			}
			Group = QueryInt("Group");
			TaskId = QueryInt("TaskId");
			Cond = QueryInt("Cond");
			Reset = QueryInt("Reset");
			return base.Initialize();
		}
	}

	/// <summary>
	/// An activity's task table, by task id.
	/// </summary>
	public abstract class ThemeTaskConfigCategory : ACategory<ThemeTaskConfig>
	{
		public override Type ConfigType => typeof(ThemeTaskConfig);

		public Dictionary<int, ThemeTaskConfig> Tasks => dict;

		protected override void OnInitialized()
		{
			foreach (ThemeTaskConfig config in Values)
			{
				config.Initialize();
			}
		}

		/// <summary>
		/// The task groups, ascending.
		/// </summary>
		public IEnumerable<int> GetGroups() => Values.Select(c => c.Group).Distinct().OrderBy(g => g);

		/// <summary>
		/// The lowest and the highest task id of the group.
		/// </summary>
		public (int, int) GetBounds(int group)
		{
			var ids = Values.Where(c => c.Group == group).Select(c => c.Id).ToList();
			return (ids.Min(), ids.Max());
		}
	}

	/// <summary>
	/// A task type: ArgType says which task args count (0 any, 1 equal to the task's TaskArg, 2 up
	/// to it, 3 from it); a type with a DataKey keeps one counter for all its tasks.
	/// </summary>
	public class ThemeTaskPoolConfig : IConfig
	{
		public string DataKey => QueryString("DataKey");

		public int ArgType => QueryInt("ArgType");

		public bool IsSpecific => QueryBoolean("IsSpecific");
	}

	[ConfigAttribute(-1073741568)]
	public class ThemeTaskPoolConfigCategory : ACategory<ThemeTaskPoolConfig>
	{
		public static ThemeTaskPoolConfigCategory Instance;

		public override Type ConfigType => typeof(ThemeTaskPoolConfig);

		public override string ConfigFile => "Theme/ThemeTaskPoolConfig";

		public override void EndInit()
		{
			base.EndInit();
			Instance = this;
		}
	}

	/// <summary>
	/// An activity kind (theme type): the class of its handler (Handler) and of its role state
	/// (Entity, a Theme when empty), its reward table (Config) and task table (Task) by file name.
	/// </summary>
	public class ThemePoolConfig : IConfig
	{
		public string Name => QueryString("Name");

		public string Handler => QueryString("Handler");

		/// <summary>
		/// The class of the kind's handler on the center server (ZoneThemeComponent), none when empty.
		/// </summary>
		public string ZoneHandler => QueryString("ZoneHandler");

		public string Entity => QueryString("Entity");

		public string Config => QueryString("Config");

		public string Task => QueryString("Task");

		/// <summary>
		/// The kind's further tables by file name.
		/// </summary>
		public string Config2 => QueryString("Config2");

		public string Config3 => QueryString("Config3");

		public string Config4 => QueryString("Config4");

		/// <summary>
		/// Switches the kind's activities off.
		/// </summary>
		public bool Disable => QueryBoolean("Disable");

		public ThemeConfigCategory GetCategory() => ACategory.GetCategory(Config) as ThemeConfigCategory;

		public ThemeTaskConfigCategory GetTaskCategory() => ACategory.GetCategory(Task) as ThemeTaskConfigCategory;

		/// <summary>
		/// The kind's second table, named by Config2.
		/// </summary>
		public T GetCategory2<T>() where T : class => ACategory.GetCategory(QueryString("Config2")) as T;
	}

	[ConfigAttribute(-1073741568)]
	public class ThemePoolConfigCategory : ACategory<ThemePoolConfig>
	{
		public static ThemePoolConfigCategory Instance;

		public override Type ConfigType => typeof(ThemePoolConfig);

		public override string ConfigFile => "Theme/ThemePoolConfig";

		public override void EndInit()
		{
			base.EndInit();
			Instance = this;
		}
	}

	/// <summary>
	/// A configured activity: its kind (ThemeId), its time window from StartTime to EndTime
	/// (repeated every Interval days when set) and the task type whose progress is the theme's
	/// progress (ProgTask, 0 none).
	/// </summary>
	public class ThemeActivityConfig : IConfig
	{
		public int ThemeId => QueryInt("ThemeId");

		public string Name => QueryString("Name");

		public long StartTime => QueryLong("StartTime");

		public long EndTime => QueryLong("EndTime");

		public int Interval => QueryInt("Interval");

		public int ProgTask => QueryInt("ProgTask");
	}

	[ConfigAttribute(-1073741568)]
	public class ThemeActivityConfigCategory : ACategory<ThemeActivityConfig>
	{
		public static ThemeActivityConfigCategory Instance;

		public override Type ConfigType => typeof(ThemeActivityConfig);

		public override string ConfigFile => "Theme/ThemeActivityConfig";

		public override void EndInit()
		{
			base.EndInit();
			Instance = this;
		}
	}

	// The reward and task tables of the activities in Config/Theme, named by ThemePoolConfig.

	[ConfigAttribute(-1073741568)]
	public class RushConfigCategory : ThemeConfigCategory
	{
		public override string ConfigFile => "Theme/RushConfig";
	}

	[ConfigAttribute(-1073741568)]
	public class RushTaskConfigCategory : ThemeTaskConfigCategory
	{
		public override string ConfigFile => "Theme/RushTaskConfig";
	}

	[ConfigAttribute(-1073741568)]
	public class ShapeForgeConfigCategory : ThemeConfigCategory
	{
		public override string ConfigFile => "Theme/ShapeForgeConfig";
	}

	[ConfigAttribute(-1073741568)]
	public class ShopLevelConfigCategory : ThemeConfigCategory
	{
		public override string ConfigFile => "Theme/ShopLevelConfig";
	}

	[ConfigAttribute(-1073741568)]
	public class ShopLevelTaskConfigCategory : ThemeTaskConfigCategory
	{
		public override string ConfigFile => "Theme/ShopLevelTaskConfig";
	}

	[ConfigAttribute(-1073741568)]
	public class SpringOutingWishConfigCategory : ThemeConfigCategory
	{
		public override string ConfigFile => "Theme/SpringOutingWishConfig";
	}

	[ConfigAttribute(-1073741568)]
	public class StepChargeTaskConfigCategory : ThemeTaskConfigCategory
	{
		public override string ConfigFile => "Theme/StepChargeTaskConfig";
	}

	[ConfigAttribute(-1073741568)]
	public class CollectTaskConfigCategory : ThemeTaskConfigCategory
	{
		public override string ConfigFile => "Theme/CollectTaskConfig";
	}

	[ConfigAttribute(-1073741568)]
	public class TaskGroupConfigCategory : ThemeTaskConfigCategory
	{
		public override string ConfigFile => "Theme/TaskGroupConfig";
	}

	[ConfigAttribute(-1073741568)]
	public class TaskTrainConfigCategory : ThemeConfigCategory
	{
		public override string ConfigFile => "Theme/TaskTrainConfig";
	}

	[ConfigAttribute(-1073741568)]
	public class TaskTrainTaskConfigCategory : ThemeTaskConfigCategory
	{
		public override string ConfigFile => "Theme/TaskTrainTaskConfig";
	}
}
