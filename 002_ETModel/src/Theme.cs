namespace ETModel
{
	/// <summary>
	/// A role's state in one run of an activity, one field of the role's hash {guid}:themes under
	/// the activity's Index: the run (start, end), its progress, the claimed rows and tasks, the
	/// task counters and the game day it was last stepped.
	/// </summary>
	public class Theme : AGameplayEntity
	{
		private readonly RoleThemes themes;

		public Role Domain => themes.Role;

		/// <summary>
		/// The role's section that holds the theme.
		/// </summary>
		public string DataKey => themes.DataKey;

		public string Index => m_Index;

		public int ID => GetInt("id");

		/// <summary>
		/// The activity kind, a ThemePoolConfig row.
		/// </summary>
		public int ThemeId => GetInt("type");

		public long StartTime => GetLong("start");

		public long EndTime => GetLong("end");

		/// <summary>
		/// Which repeat of its activity the run is, from 0.
		/// </summary>
		public int Loops => ThemeActivityConfigCategory.Instance?.Get(ID) is { Interval: > 0 } activity ? (int)((StartTime - activity.StartTime) / (activity.Interval * 86400L)) : 0;

		public int ProgValue
		{
			get => GetInt("prog");
			set => SetInt("prog", value);
		}

		public int ProgValue2
		{
			get => GetInt("prog2");
			set => SetInt("prog2", value);
		}

		/// <summary>
		/// The server-wide progress of the run, copied from the activity's module.
		/// </summary>
		public int ShareProgValue
		{
			get => GetInt("share");
			set => SetInt("share", value);
		}

		/// <summary>
		/// The start of the game day the theme was last stepped on.
		/// </summary>
		public long StepDay
		{
			get => GetLong("step");
			set => SetLong("step", value);
		}

		/// <summary>
		/// The game day of the run: 1 on its first day, counted no further than its end.
		/// </summary>
		public int StepDays => (int)Math.Round((DateMgr.Game.GetDayStartTime(Math.Min(DateMgr.Game.Now, EndTime - 1)) - DateMgr.Game.GetDayStartTime(StartTime)) / 86400.0) + 1;

		public Theme(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
		{
			themes = (RoleThemes)container;
		}

		public bool IsOpening()
		{
			long now = DateMgr.Game.Now;
			return now >= StartTime && now < EndTime;
		}

		public DData GetReadOnlyData() => Export();

		public ThemePoolConfig GetConfig() => ThemePoolConfigCategory.Instance?.Get(ThemeId);

		public ThemeConfigCategory GetCategory() => GetConfig()?.GetCategory();

		public ThemeTaskConfigCategory GetTaskCategory() => GetConfig()?.GetTaskCategory();

		/// <summary>
		/// The reward rows by No, null when the activity has none.
		/// </summary>
		public Dictionary<int, ThemeConfig> GetConfigs() => GetCategory()?.Configs;

		public ThemeConfig GetConfig(int no) => GetConfigs()?.GetValueOrDefault(no);

		public ThemeConfig GetFirstConfig() => GetConfigs()?.Values.OrderBy(c => c.No).FirstOrDefault();

		/// <summary>
		/// The tasks by id, null when the activity has none.
		/// </summary>
		public Dictionary<int, ThemeTaskConfig> GetTasks() => GetTaskCategory()?.Tasks;

		public ThemeTaskConfig GetTaskConfig(int task) => GetTaskCategory()?.Get(task);

		public int GetMaxNo() => GetConfigs()?.Keys.DefaultIfEmpty().Max() ?? 0;

		public int GetMaxTaskId() => GetTasks()?.Keys.DefaultIfEmpty().Max() ?? 0;

		/// <summary>
		/// The lowest row No from 1 to maxNo not claimed yet, 0 when none.
		/// </summary>
		public int FirstUnBonus(int maxNo) => GetConfigs()?.Keys.Where(no => no > 0 && no <= maxNo && !IsBonused(no)).DefaultIfEmpty().Min() ?? 0;

		/// <summary>
		/// The lowest task id up to maxTaskId not claimed yet, 0 when none.
		/// </summary>
		public int FirstUnBonusTask(int maxTaskId) => GetTasks()?.Keys.Where(id => id > 0 && id <= maxTaskId && !IsTaskBonused(id)).DefaultIfEmpty().Min() ?? 0;

		public bool IsBonused(int no) => GetData("bonus")?.ContainsKey(no.ToString()) == true;

		public void SetBonused(int no) => SetFlag("bonus", no);

		public bool IsTaskBonused(int task) => GetData("tbonus")?.ContainsKey(task.ToString()) == true;

		public void SetTaskBonused(int task) => SetFlag("tbonus", task);

		private void SetFlag(string key, int id)
		{
			DData flags = GetData(key) ?? new DData();
			flags.SetInt(id.ToString(), 1);
			SetData(key, flags);
		}

		/// <summary>
		/// Whether the theme's progress reached row no's Cond.
		/// </summary>
		public bool IsFinish(int no) => GetConfig(no) is ThemeConfig config && ProgValue >= config.Cond;

		public bool IsTaskFinish(int task) => GetTaskConfig(task) is ThemeTaskConfig config && GetTaskProg(task) >= config.Cond;

		/// <summary>
		/// A task's progress: its own counter, else the counter of its task type, else the greater
		/// of the theme's and the server-wide progress.
		/// </summary>
		public int GetTaskProg(int task)
		{
			DData counters = GetData("tprog");
			if (counters != null && counters.ContainsKey(task.ToString()))
			{
				return counters.QueryInt(task.ToString());
			}
			ThemeTaskConfig config = GetTaskConfig(task);
			if (counters != null && config != null && counters.ContainsKey("t" + config.TaskId))
			{
				return counters.QueryInt("t" + config.TaskId);
			}
			return Math.Max(ProgValue, ShareProgValue);
		}

		/// <summary>
		/// Adds value to the counter of task key, or to the counter of its task type when key is
		/// the type itself or the type keeps one counter (DataKey).
		/// </summary>
		public void AddTaskProgress(int key, int value, ThemeTaskPoolConfig taskType)
		{
			string counter = taskType != null && (key == taskType.Id || !string.IsNullOrEmpty(taskType.DataKey)) ? "t" + taskType.Id : key.ToString();
			DData counters = GetData("tprog") ?? new DData();
			counters.AddInt(counter, value);
			SetData("tprog", counters);
		}

		/// <summary>
		/// Daily tasks (Reset 1) start again: counters and claims cleared.
		/// </summary>
		public void ResetDailyTasks()
		{
			DData counters = GetData("tprog") ?? new DData();
			DData flags = GetData("tbonus") ?? new DData();
			foreach (var pair in GetTasks() ?? new Dictionary<int, ThemeTaskConfig>())
			{
				if (pair.Value.Reset == 1)
				{
					counters.Remove(pair.Key.ToString());
					counters.Remove("t" + pair.Value.TaskId);
					flags.Remove(pair.Key.ToString());
				}
			}
			SetData("tprog", counters);
			SetData("tbonus", flags);
		}

		public static class TaskBonusFlag
		{
			/// <summary>
			/// The first task id from low to high not claimed yet; high + 1 when none.
			/// </summary>
			public static int FirstFalse(Theme theme, int high, int low)
			{
				int id = low;
				while (id <= high && theme.IsTaskBonused(id))
				{
					id++;
				}
				return id;
			}
		}
	}

	/// <summary>
	/// 春郊许愿: the rows a charge chose, owed to the role.
	/// </summary>
	public class SpringOutingWish : Theme
	{
		/// <summary>
		/// Bit n set: row No n was chosen.
		/// </summary>
		public long SelectBonus
		{
			get => GetLong("sel");
			set => SetLong("sel", value);
		}

		public SpringOutingWish(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
		{
		}

		public void SetBonusSelect(int id) => SelectBonus |= 1L << id;
	}

	/// <summary>
	/// The role's themes by activity Index, each saved as one field of the hash {guid}:themes.
	/// </summary>
	public class RoleThemes : AGameplayContainer
	{
		public override string DataKey => Role.SaveKey.Themes;

		public Role Role { get; }

		public RoleThemes(Role role, DData db) : base(role, db)
		{
			Role = role;
		}

		/// <summary>
		/// A theme is of the class its activity kind names (ThemePoolConfig.Entity), else a Theme.
		/// </summary>
		protected override DEntity DefaultCreateChildEntity(string index, bool isDirty, DData entityDB)
		{
			string entity = ThemePoolConfigCategory.Instance?.Get(entityDB?.QueryInt("type") ?? 0)?.Entity;
			Type type = string.IsNullOrEmpty(entity) ? null : Type.GetType("ETModel." + entity);
			return (DEntity)Activator.CreateInstance(type ?? typeof(Theme), this, index, entityDB, isDirty);
		}
	}

	public partial class Role
	{
		public RoleThemes Themes;

		/// <summary>
		/// The role's theme of the activity with that Index, null when it has none.
		/// </summary>
		public Theme GetTheme(string index) => Themes.Query(index) as Theme;

		public Theme GetTheme(int id) => GetTheme(id.ToString());

		/// <summary>
		/// The role's theme of the activity kind, null when it has none.
		/// </summary>
		public Theme GetThemeByType(int type) => Themes.Values.OfType<Theme>().FirstOrDefault(t => t.ThemeId == type);
	}
}
