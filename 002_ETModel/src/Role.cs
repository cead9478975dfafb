namespace ETModel
{
	/// <summary>
	/// A persistent character: its sections are the Redis hashes {guid}:{section}, loaded at login
	/// and saved after each command.
	/// </summary>
	public partial class Role : GameplayDomain
	{
		public class SaveKey
		{
			public const string Profile = "profile";
			public const string SerProfile = "server";
			public const string Items = "items";
			public const string Tasks = "tasks";
			public const string Themes = "themes";
			public const string Units = "units";
			public const string Teams = "teams";
			public const string Lodes = "lodes";
			public const string Record = "record";
			public static readonly string[] All = { Profile, SerProfile, Items, Tasks, Themes, Units, Teams, Lodes, Record };
		}

		public string Guid { get; private set; }

		public PlayerProfile Profile;

		public ServerProfile SerProfile;

		public RoleItems Items;

		public RoleTasks Tasks;

		public CultivateData CultivateData;

		public RoleRecord Record;

		/// <summary>
		/// The player of the role, set when one is made for it.
		/// </summary>
		public Player Player;

		/// <summary>
		/// What GiveBonus gave since the last ExportBonus, by item id.
		/// </summary>
		private readonly DData givenBonus = new DData();

		/// <summary>
		/// The role value each state-based task follows; RefreshTaskProg copies it to the task.
		/// </summary>
		private static readonly Dictionary<int, Func<Role, long>> taskSources = new Dictionary<int, Func<Role, long>>
		{
			{ 1090, role => role.Profile.WorldTreeLevel },
		};

		/// <summary>
		/// The task whose progress is the amount the role has charged.
		/// </summary>
		public const int ChargeTask = 1050;

		protected override string[] DataKeys => SaveKey.All;

		public Role() : base(nameof(Role))
		{
		}

		/// <summary>
		/// The saved role, or an empty one when the guid is new.
		/// </summary>
		public static async ETTask<Role> LoadAsync(string guid)
		{
			var role = new Role { Guid = guid };
			await role.LoadSectionsAsync(guid);
			return role;
		}

		protected override void Import(DData data)
		{
			Profile = AddDObject(new PlayerProfile(this, data));
			SerProfile = AddDObject(new ServerProfile(this, data));
			Items = AddDObject(new RoleItems(this, data));
			Tasks = AddDObject(new RoleTasks(this, data));
			Themes = AddDContainer(new RoleThemes(this, data));
			UnitContainer = AddDContainer(new RoleUnits(this, data));
			Teams = AddDContainer(new RoleTeams(this, data));
			Lodes = AddDContainer(new RoleLodes(this, data));
			Record = AddDObject(new RoleRecord(this, data));
			CultivateData = new CultivateData(this);
			CultivateData.RefreshWorldTreeAttr();
		}

		public long GetItemNum(int itemId) => Items.GetLong(itemId.ToString());

		public void GiveBonus(int classId, int amount, string reason)
		{
			Items.SetLong(classId.ToString(), GetItemNum(classId) + amount);
			givenBonus.SetLong(classId.ToString(), givenBonus.QueryLong(classId.ToString()) + amount);
			Log.Debug("{0} gets {1} x{2}: {3}", Guid, classId, amount, reason);
		}

		public void GiveBonus(List<BonusInfo> bonus, string reason)
		{
			foreach (BonusInfo info in bonus)
			{
				GiveBonus(info.ClassId, info.Amount, reason);
			}
		}

		/// <summary>
		/// Takes amount of the item; with check, nothing is taken and false returned when the role
		/// has less. Without check the count stops at 0.
		/// </summary>
		public bool CostItem(int itemId, long amount, string reason, bool check)
		{
			long num = GetItemNum(itemId);
			if (check && num < amount)
			{
				return false;
			}
			Items.SetLong(itemId.ToString(), Math.Max(0, num - amount));
			Log.Debug("{0} pays {1} x{2}: {3}", Guid, itemId, amount, reason);
			return true;
		}

		/// <summary>
		/// The items given since the last export, {itemId: amount}, and starts a new count.
		/// </summary>
		public DData ExportBonus()
		{
			var bonus = new DData(givenBonus);
			givenBonus.Clear();
			return bonus;
		}

		public long GetTaskProg(int taskId) => Tasks.GetLong(taskId.ToString());

		/// <summary>
		/// Keeps the highest value reported for the task.
		/// </summary>
		public void SetTaskMaxRecord(int taskId, long value)
		{
			if (value > GetTaskProg(taskId))
			{
				SetTaskProg(taskId, value);
			}
		}

		/// <summary>
		/// Sets a state-based task to the role value it follows.
		/// </summary>
		public void RefreshTaskProg(int taskId)
		{
			if (taskSources.TryGetValue(taskId, out var source))
			{
				SetTaskProg(taskId, source(this));
			}
		}

		/// <summary>
		/// Sets the task's progress; a rise is told to the theme task listeners as that much
		/// progress of the task.
		/// </summary>
		private void SetTaskProg(int taskId, long value)
		{
			long old = GetTaskProg(taskId);
			Tasks.SetLong(taskId.ToString(), value);
			if (value > old)
			{
				ThemeComponent.Instance?.OnTaskProgress(this, taskId, (int)(value - old), 0);
			}
		}

		/// <summary>
		/// Records a charge: the charged total (task ChargeTask) goes up by amount and the "role
		/// charged" event 10002 (Role, amount) is raised.
		/// </summary>
		public void RecordCharge(int amount)
		{
			SetTaskProg(ChargeTask, GetTaskProg(ChargeTask) + amount);
			Game.EventSystem.Run(10002, this, amount);
		}

		/// <summary>
		/// Records the payments the billing service has taken for the role since the last check.
		/// </summary>
		public void CheckCharges()
		{
			foreach (int amount in Billing.TakePaid(Guid))
			{
				RecordCharge(amount);
			}
		}
	}

	public partial class PlayerProfile : AGameplayObject
	{
		public override string DataKey => Role.SaveKey.Profile;

		/// <summary>
		/// Stored harvest amounts not yet collected.
		/// </summary>
		public DData WorldTreeData
		{
			get => GetData("worldTreeData");
			set => SetData("worldTreeData", value);
		}

		/// <summary>
		/// Harvest owed back before new harvest is paid out.
		/// </summary>
		public int WorldTreeArrears
		{
			get => GetInt("worldTreeArrears");
			set => SetInt("worldTreeArrears", value);
		}

		public int WorldTreeLevel
		{
			get => GetInt("worldTreeLevel");
			set => SetInt("worldTreeLevel", value);
		}

		/// <summary>
		/// The levels passed in all, which unlock hero poetry chapters.
		/// </summary>
		public int TotalPassLevel
		{
			get => GetInt("totalPassLevel");
			set => SetInt("totalPassLevel", value);
		}

		public PlayerProfile(DDomain domain, DData db = null) : base(domain, db)
		{
		}
	}

	public class ServerProfile : AGameplayObject
	{
		public override string DataKey => Role.SaveKey.SerProfile;

		public string FirebaseToken
		{
			get => GetString("firebaseToken");
			set => SetString("firebaseToken", value);
		}

		public ServerProfile(DDomain domain, DData db = null) : base(domain, db)
		{
		}

		/// <summary>
		/// Whether the one-time repair of key has been done on the role (field "fixed").
		/// </summary>
		public bool CheckFixed(int key) => GetData("fixed")?.QueryBoolean(key.ToString()) == true;

		public void SetFixed(int key, bool value)
		{
			DData keys = GetData("fixed") ?? new DData();
			keys.SetBoolean(key.ToString(), value);
			SetData("fixed", keys);
		}

		/// <summary>
		/// Marks the repair of key done; false when it was done already.
		/// </summary>
		public bool TrySetFixed(int key)
		{
			if (CheckFixed(key))
			{
				return false;
			}
			SetFixed(key, true);
			return true;
		}
	}

	/// <summary>
	/// The role's records of its features, by name (hash {guid}:record).
	/// </summary>
	public class RoleRecord : AGameplayObject
	{
		public override string DataKey => Role.SaveKey.Record;

		public RoleRecord(DDomain domain, DData db = null) : base(domain, db)
		{
		}
	}

	/// <summary>
	/// Item counts by item id.
	/// </summary>
	public class RoleItems : AGameplayObject
	{
		public override string DataKey => Role.SaveKey.Items;

		public RoleItems(DDomain domain, DData db = null) : base(domain, db)
		{
		}
	}

	/// <summary>
	/// Task progress by task id.
	/// </summary>
	public class RoleTasks : AGameplayObject
	{
		public override string DataKey => Role.SaveKey.Tasks;

		public RoleTasks(DDomain domain, DData db = null) : base(domain, db)
		{
		}
	}
}
