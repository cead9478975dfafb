using ETModel;

namespace ETHotfix
{
	public static class TrialTowerExtension
	{
		/// <summary>
		/// The trial tower battle of the player's current storey in the mode of the type: the role's
		/// team against the storey's enemy, one unit a wave (eteamcache, shape 1), from the wave the
		/// player reached (PvpEnmeyWave); seeded with the mode's rank score. Null for another type,
		/// or without a team or enemy.
		/// </summary>
		public static DData CreateBattle(Player player, BattleType type)
		{
			bool single = type == BattleType.TrialTowerSingle;
			if (!single && type != BattleType.TrialTowerAll)
			{
				return null;
			}
			TrialTowerInfo info = player.TrialTowerInfo;
			int[] enemy = TrialTowerRewardConfigCategory.Instance.GetConfig(single, info.GetStorey(single))?.Enemy;
			DData team = player.GetBattleTeam(type);
			if (enemy == null || team == null)
			{
				return null;
			}
			var slots = enemy.Select((unitId, i) => (object)new DData("Slot", i, "UnitId", unitId)).ToList();
			return new DData("seed", single ? info.SingleLevel : info.AllLevel, "Shape", team.QueryData("team")?.QueryInt("Shape") ?? 0,
				"PvpEnmeyWave", info.GetWave(single), "PvpMyWave", 0, "teamcache", team,
				"eteamcache", new DData("Name", "TrialTower", "team", new DData("Shape", 1, "SlotInfos", slots)));
		}

		/// <summary>
		/// A copy of a team record with the units of one wave: the formation's column wave (slot /
		/// shape, 3 rows when shape is not set), moved to the front column. Null for a null team.
		/// </summary>
		public static DData GetTrialTowerSingleTeamDb(DData db, int wave, int shape)
		{
			if (db == null)
			{
				return null;
			}
			shape = shape > 0 ? shape : 3;
			var result = new DData(db);
			DData team = result.QueryData("team") ?? new DData();
			List<DData> slots = (team.QueryDataList("SlotInfos") ?? new List<DData>()).Where(s => s.QueryInt("Slot") / shape == wave).ToList();
			foreach (DData slot in slots)
			{
				slot.SetInt("Slot", slot.QueryInt("Slot") % shape);
			}
			team.Set("SlotInfos", slots);
			result.SetData("team", team);
			return result;
		}
	}
}
