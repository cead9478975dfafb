using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// How a placement check sees the other teams: GetSlotMulti(team, iid, unitId, includeShare)
	/// gives the (slot, team number) where the unit (by iid when above 0, else by class) stands in
	/// team, or with includeShare in any team; (0, 0) when nowhere.
	/// </summary>
	public class TeamUnitUpRuleContext
	{
		public bool IsFinalFormationReplay;
		public Func<TeamEns, long, int, bool, ValueTuple<int, int>> GetSlotMulti;
	}

	public class TeamUnitUpRuleResult
	{
		public bool Success;
		public string Error;
	}

	public static class TeamUnitUpRuleService
	{
		/// <summary>
		/// Whether unit may be put in slot of team, given what sandbox holds so far: the unit must
		/// be the role's, of the kind the slot takes, and its class not already in the team.
		/// </summary>
		public static TeamUnitUpRuleResult Validate(Player player, TeamEns team, TeamEns sandbox, UnitEns unit, int slot, TeamUnitUpRuleContext context)
		{
			if (unit == null || player.GetUnit(unit.IID) != unit)
			{
				return new TeamUnitUpRuleResult { Error = "单位不存在" };
			}
			if (UnitSlotConfigCategory.Instance.Get(slot)?.UnitType != UnitConfigCategory.Instance.Get(unit.UnitId)?.UnitType)
			{
				return new TeamUnitUpRuleResult { Error = "单位不能放入该槽位" };
			}
			if (context.GetSlotMulti(sandbox, 0, unit.UnitId, false).Item1 != 0)
			{
				return new TeamUnitUpRuleResult { Error = "同一单位不能重复上阵" };
			}
			return new TeamUnitUpRuleResult { Success = true };
		}
	}
}
