namespace ETModel
{
	public partial class Role
	{
		public RoleUnits UnitContainer;

		public RoleTeams Teams;

		public RoleCacheUnits CacheUnits => new RoleCacheUnits(Profile);

		/// <summary>
		/// The role's team of that type, null when it has none.
		/// </summary>
		public TeamEns GetTeam(TeamType type) => GetTeam(TeamConfig.GetTeam(type));

		/// <summary>
		/// The role's first unit of that class (UnitConfig), null when it has none.
		/// </summary>
		public UnitEns GetUnitByClassId(int classId) => GetUnitByClassId(classId, 1);
	}

	/// <summary>
	/// A unit the role owns, saved under its IID: {id: unit class (UnitConfig)}.
	/// </summary>
	public class UnitEns : AGameplayEntity
	{
		public long IID => long.Parse(m_Index);

		public int UnitId => GetInt("id");

		public UnitEns(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
		{
		}
	}

	/// <summary>
	/// The role's units by IID, the hash {guid}:units.
	/// </summary>
	public class RoleUnits : AGameplayContainer
	{
		public override string DataKey => Role.SaveKey.Units;

		public RoleUnits(Role role, DData db) : base(role, db)
		{
		}

		protected override DEntity DefaultCreateChildEntity(string index, bool isDirty, DData entityDB) => new UnitEns(this, index, entityDB, isDirty);

		public UnitEns GetUnit(long iid) => Query(iid.ToString()) as UnitEns;
	}

	/// <summary>
	/// A team of the role, saved under its number: Slots ("l") holds the IID of the unit in each
	/// slot by UnitSlotConfig.KEY(slot); IID2Slot and ID2Unit are the look-ups built from it.
	/// </summary>
	public class TeamEns : AGameplayEntity
	{
		private readonly RoleTeams teams;

		public Dictionary<long, int> IID2Slot = new Dictionary<long, int>();

		/// <summary>
		/// The IID of each unit class in the team.
		/// </summary>
		public Dictionary<int, long> ID2Unit = new Dictionary<int, long>();

		public int No => int.Parse(m_Index);

		/// <summary>
		/// Set it again after changing it, so the change is saved.
		/// </summary>
		public DData Slots
		{
			get => GetData("l") ?? new DData();
			set => SetData("l", value);
		}

		public TeamEns(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
		{
			teams = (RoleTeams)container;
		}

		/// <summary>
		/// The role's unit in the slot, null when the slot is empty.
		/// </summary>
		public UnitEns GetUnit(int slot) => teams.Role.UnitContainer.GetUnit(Slots.QueryLong(UnitSlotConfig.KEY(slot)));

		/// <summary>
		/// Builds the look-ups again from Slots. notify (tell the client) and power (count the
		/// team's power again) ask for what this server does not keep.
		/// </summary>
		public void RefreshSlots(bool notify, bool power)
		{
			IID2Slot.Clear();
			ID2Unit.Clear();
			DData slots = Slots;
			foreach (var kv in slots)
			{
				UnitEns unit = GetUnit(int.Parse(kv.Key));
				if (unit != null)
				{
					IID2Slot[unit.IID] = int.Parse(kv.Key);
					ID2Unit[unit.UnitId] = unit.IID;
				}
			}
		}

		public void RefreshSlots() => RefreshSlots(false, false);

		public string Index => m_Index;

		/// <summary>
		/// The team whose units this one fights with instead of its own (field "link"), 0 none.
		/// </summary>
		public int LinkTeam => GetInt("link");

		public UnitEns GetUnit(UnitSlotType slot) => GetUnit((int)slot);

		/// <summary>
		/// The units standing in the team.
		/// </summary>
		public int GetHerosCount() => IID2Slot.Count;

		/// <summary>
		/// The slot of the unit, 0 when it is not in the team.
		/// </summary>
		public int GetSlot(long iid) => IID2Slot.TryGetValue(iid, out int slot) ? slot : 0;

		public int GetSlotByUnitId(int unitId) => ID2Unit.TryGetValue(unitId, out long iid) ? GetSlot(iid) : 0;
	}

	/// <summary>
	/// The role's teams by team number (TeamConfig.GetTeam), the hash {guid}:teams.
	/// </summary>
	public class RoleTeams : AGameplayContainer
	{
		public override string DataKey => Role.SaveKey.Teams;

		public Role Role { get; }

		public RoleTeams(Role role, DData db) : base(role, db)
		{
			Role = role;
			foreach (TeamEns team in Values)
			{
				team.RefreshSlots(false, false);
			}
		}

		protected override DEntity DefaultCreateChildEntity(string index, bool isDirty, DData entityDB) => new TeamEns(this, index, entityDB, isDirty);

		/// <summary>
		/// A new empty team number no, in place of one there.
		/// </summary>
		public TeamEns Create(int no) => (TeamEns)New(KEY(no), new DData());

		public void Drop(int no) => Remove(KEY(no));

		/// <summary>
		/// As Create(no); allowPart says whether the team may be given the shared part, which a new
		/// empty team never holds.
		/// </summary>
		public TeamEns Create(int no, bool allowPart) => Create(no);
	}

	public static class TeamEnsExtension
	{
		/// <summary>
		/// Fills dst with src's units slot by slot; a slot in slotOverrides gets the unit IID given
		/// there instead (0: left empty).
		/// </summary>
		public static void QuickTeam(TeamEns dst, TeamEns src, Dictionary<int, long> slotOverrides)
		{
			DData slots = new DData(src.Slots);
			foreach (var kv in slotOverrides ?? new Dictionary<int, long>())
			{
				if (kv.Value == 0)
				{
					slots.Remove(UnitSlotConfig.KEY(kv.Key));
				}
				else
				{
					slots.SetLong(UnitSlotConfig.KEY(kv.Key), kv.Value);
				}
			}
			dst.Slots = slots;
			dst.RefreshSlots(false, false);
		}
	}

	/// <summary>
	/// The units taken down from teams into the role's pool (化灵池), the profile field
	/// "cacheUnits": {IID: the team number it left}.
	/// </summary>
	public class RoleCacheUnits
	{
		private const string Key = "cacheUnits";

		private readonly PlayerProfile profile;

		public RoleCacheUnits(PlayerProfile profile)
		{
			this.profile = profile;
		}

		public void DownCacheUnit(UnitEns unit, int teamNo, bool toPool) => DownCacheUnit(unit.IID, teamNo, toPool);

		public void DownCacheUnit(long iid, int teamNo, bool toPool)
		{
			if (!toPool)
			{
				return;
			}
			profile.SetData(Key, profile.Part(Key, d => d.SetInt(iid.ToString(), teamNo)));
		}
	}

	/// <summary>
	/// A team slot by number: the kind of unit it takes (UnitType).
	/// </summary>
	public class UnitSlotConfig : IConfig
	{
		public ETHotfix.UnitType UnitType => Enum.TryParse(QueryString("UnitType"), out ETHotfix.UnitType t) ? t : ETHotfix.UnitType.Soldier;

		/// <summary>
		/// The key of a slot in a team's Slots.
		/// </summary>
		public static string KEY(int slot) => SimpleString.GetString(slot);

		public static string KEY(UnitSlotType slot) => KEY((int)slot);

		/// <summary>
		/// The slot of a key of a team's Slots.
		/// </summary>
		public static int KEY(string key) => int.Parse(key);
	}

	[ConfigAttribute(-1073741568)]
	public class UnitSlotConfigCategory : ACategory<UnitSlotConfig>
	{
		public static UnitSlotConfigCategory Instance;

		public override Type ConfigType => typeof(UnitSlotConfig);

		public override string ConfigFile => "UnitSlotConfig";

		public override void EndInit()
		{
			base.EndInit();
			Instance = this;
		}

		public bool IsReinforcements(int slot) => Get(slot)?.UnitType == ETHotfix.UnitType.Reinforcements;
	}
}
