using ETModel;

namespace ETHotfix
{
	public static class BattleHelper
	{
		/// <summary>
		/// Runs the battle of round {seed, team, eteam} to its end on this server and removes it:
		/// {resultDb{state: 4 when the team won, else 3; time}, logDb{log}}; Data_Error when the type
		/// has no battle field.
		/// </summary>
		public static async ETTask<DData> QueryBattle(BattleType type, DData round)
		{
			BaseBattleField battle = BattleMgr.Instance.CreateBattle(round.QueryLong("seed"), type, true, BaseBattleArgs.Create(type, round));
			if (battle == null)
			{
				return ResponseUtil.CommonError(nameof(Localize.Data_Error));
			}
			try
			{
				battle.RunToEnd();
				var finished = new ETTask();
				BattleMgr.Instance.FinishBattle(battle.BattleId, () => finished.SetResult());
				await finished;
				DData result = battle.BattleInfo.Result;
				return new DData("resultDb", new DData("state", result.QueryBoolean("isWin") ? 4 : 3, "time", result.QueryDouble("time")),
					"logDb", new DData("log", battle.BattleInfo.ExportAnalyzeLog()));
			}
			finally
			{
				BattleMgr.Instance.RemoveBattle(battle.BattleId);
			}
		}

		/// <summary>
		/// Checks a battle that the player fought on the client by running it again: the team
		/// (args.team) meets each wave of the enemy (args.eteamcache, a wave a formation column)
		/// from args.PvpEnmeyWave on, seeded with the battle's seed and the wave, until it loses a
		/// wave or none is left. Success when the client's isWin and wave (the wave it ended on)
		/// are the replay's, else Battle_NotMatch.
		/// </summary>
		public static async ETTask<DData> QueryBattleAuto(BattleType type, Player player, DData args)
		{
			DData eteam = args.QueryData("eteamcache");
			int shape = eteam?.QueryData("team")?.QueryInt("Shape") ?? 0;
			long seed = player.GetBattleInherit(type).QueryLong("seed");
			int wave = args.QueryInt("PvpEnmeyWave");
			bool isWin = false;
			for (; ; wave++)
			{
				DData enemy = TrialTowerExtension.GetTrialTowerSingleTeamDb(eteam, wave, shape);
				if (enemy == null || enemy.QueryData("team").QueryDataList("SlotInfos").Count == 0)
				{
					isWin = true;
					wave--;
					break;
				}
				DData raw = await QueryBattle(type, new DData("seed", seed + wave, "team", new DData(args.QueryData("team")), "eteam", enemy));
				if (!ErrType.IsSuccess(raw))
				{
					return raw;
				}
				if (raw.QueryData("resultDb").QueryInt("state") != 4)
				{
					break;
				}
			}
			if (isWin != args.QueryBoolean("isWin") || wave != args.QueryInt("wave"))
			{
				return ResponseUtil.CommonError(nameof(Localize.Battle_NotMatch));
			}
			return ResponseUtil.Success;
		}
	}
}
