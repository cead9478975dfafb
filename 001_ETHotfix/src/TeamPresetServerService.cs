using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// What a team takes into battle besides its units: the team's slots, its castle (shape) and
	/// collection skills by slot position and its engram forge skill layout [{iid, slot}] (team
	/// fields shapeSkills, collectSkills and engram).
	/// </summary>
	public class TeamPresetSnapshot
	{
		public DData Data { get; set; }

		public List<int> ShapeSkills => Data.QueryIntList("shapeSkills");

		public List<int> CollectionSkills => Data.QueryIntList("collectSkills");

		public IEnumerable<DData> EngramForgeSkillLayout => Data.QueryDataList("engram") ?? new List<DData>();

		public static long GetEngramForgeSkillIid(DData layout) => layout.QueryLong("iid");

		public static int GetEngramForgeSkillSlot(DData layout) => layout.QueryInt("slot");
	}

	public static class TeamPresetSnapshotService
	{
		public static TeamPresetSnapshot Capture(Role role, TeamEns team, TeamType type)
		{
			DData data = new DData("no", team.No, "type", (int)type, "slots", new DData(team.Slots));
			data.Set("shapeSkills", team.GetIntList("shapeSkills") ?? new List<int>());
			data.Set("collectSkills", team.GetIntList("collectSkills") ?? new List<int>());
			data.Set("engram", team.GetDataList("engram") ?? new List<DData>());
			return new TeamPresetSnapshot { Data = data };
		}
	}

	public enum TeamPresetConflictCode
	{
		HeroPartMutex,
		HeroShapeTravelMutex,
		HeroSkillMutex,
		HeroRowFamilyConflict,
		HeroEngramMutex,
		GlobalShapeInvalid,
		GlobalCollectInvalid,
		GlobalSkillInvalid,
		GlobalEngramInvalid,
		EngramForgeInvalidSlot,
		HeroSkillUnsupported,
	}

	/// <summary>
	/// A conflict of the team at TeamIndex (in the snapshots checked; below 0 all of them) in Slot.
	/// </summary>
	public class TeamPresetConflictItem
	{
		public int TeamIndex;
		public TeamPresetConflictCode Code;
		public int Slot;
	}

	public class TeamPresetConflictResult
	{
		public List<TeamPresetConflictItem> Items { get; } = new List<TeamPresetConflictItem>();
	}

	public static class TeamPresetServerService
	{
		/// <summary>
		/// Checks count team snapshots from first against each other: a unit already standing in
		/// an earlier team is a HeroPartMutex of the later one, an engram forge item already laid
		/// out a HeroEngramMutex.
		/// </summary>
		public static TeamPresetConflictResult ValidateSnapshots(Player player, int first, int count, List<DData> snapshots)
		{
			var result = new TeamPresetConflictResult();
			var units = new HashSet<long>();
			var engrams = new HashSet<long>();
			for (int index = first; index < first + count && index < snapshots.Count; index++)
			{
				DData slots = snapshots[index].QueryData("slots") ?? new DData();
				foreach (var kv in slots)
				{
					if (slots.QueryLong(kv.Key) > 0 && !units.Add(slots.QueryLong(kv.Key)))
					{
						result.Items.Add(new TeamPresetConflictItem { TeamIndex = index - first, Code = TeamPresetConflictCode.HeroPartMutex, Slot = UnitSlotConfig.KEY(kv.Key) });
					}
				}
				foreach (DData layout in snapshots[index].QueryDataList("engram") ?? new List<DData>())
				{
					if (TeamPresetSnapshot.GetEngramForgeSkillIid(layout) > 0 && !engrams.Add(TeamPresetSnapshot.GetEngramForgeSkillIid(layout)))
					{
						result.Items.Add(new TeamPresetConflictItem { TeamIndex = index - first, Code = TeamPresetConflictCode.HeroEngramMutex, Slot = TeamPresetSnapshot.GetEngramForgeSkillSlot(layout) });
					}
				}
			}
			return result;
		}
	}
}
