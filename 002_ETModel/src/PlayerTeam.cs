namespace ETModel
{
	/// <summary>
	/// The team slots a feature names.
	/// </summary>
	public enum UnitSlotType
	{
		FirstPart = 301,
	}

	public partial class Role
	{
		/// <summary>
		/// The role's team number no, null when it has none.
		/// </summary>
		public TeamEns GetTeam(int no) => Teams.Query(SimpleString.GetString(no)) as TeamEns;

		/// <summary>
		/// The role's n-th unit (from 1) of that class (UnitConfig), null when it has fewer.
		/// </summary>
		public UnitEns GetUnitByClassId(int classId, int n) => UnitContainer.Values.OfType<UnitEns>().Where(u => u.UnitId == classId).ElementAtOrDefault(n - 1);
	}

	public partial class Player
	{
		public TeamEns GetTeam(int no) => Role.GetTeam(no);

		public UnitEns GetUnit(long iid) => Role.UnitContainer.GetUnit(iid);

		public bool IsUnlock(int type) => Role.IsUnlock(type);

		/// <summary>
		/// The castle (shape) and collection skill slots the role has opened (profile fields
		/// shapeSlot and collectSlot).
		/// </summary>
		public int GetShapeUnlockSlot() => Profile.GetInt("shapeSlot");

		public int GetCollectUnlockSlot() => Profile.GetInt("collectSlot");

		/// <summary>
		/// The battle record of the role's team of the type: the role (Name, ActorId its UID) and
		/// the team's units by slot, at most maxUnits of them.
		/// </summary>
		public DData GetBattleTeamDb(TeamType type, int maxUnits)
		{
			TeamEns team = Role.GetTeam(type);
			var slots = new List<DData>();
			foreach (var kv in team?.IID2Slot.OrderBy(kv => kv.Value).Take(maxUnits) ?? Enumerable.Empty<KeyValuePair<long, int>>())
			{
				slots.Add(new DData("Slot", kv.Value, "UnitId", GetUnit(kv.Key).UnitId, "IID", kv.Key));
			}
			return new DData("Name", Profile.GetString("name") ?? "", "ActorId", UID, "IsRobot", false,
				"team", new DData("Shape", team?.GetInt("shape") ?? 0, "TeamType", (int)type, "SlotInfos", slots));
		}
	}
}
