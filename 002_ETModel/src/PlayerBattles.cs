using ETHotfix;

namespace ETModel
{
	public partial class Player
	{
		/// <summary>
		/// The battles the player is in, by battle type: each the record the battle started with
		/// (see TrialTowerExtension.CreateBattle); a cleared record is no battle.
		/// </summary>
		public PlayerBattles HookBattles { get; } = new PlayerBattles();

		/// <summary>
		/// The player's battle of the type; when there is none, the battle that the player's state
		/// gives is started. Null when none can start.
		/// </summary>
		public DData GetBattleInherit(BattleType type)
		{
			DData battle = HookBattles.Get((int)type);
			if (battle == null || battle.Count == 0)
			{
				battle = TrialTowerExtension.CreateBattle(this, type);
				if (battle != null)
				{
					HookBattles[(int)type] = battle;
				}
			}
			return battle;
		}

		/// <summary>
		/// A copy of the team the role fights battles of the type with: the team record of the
		/// profile field "battleTeams" under the type's name; null when it has none.
		/// </summary>
		public DData GetBattleTeam(BattleType type)
		{
			DData team = Profile.GetData("battleTeams")?.QueryData(type.ToString());
			return team == null ? null : new DData(team);
		}

		public void RemoveBattle(BattleType type)
		{
			HookBattles.Remove((int)type);
		}
	}

	public class PlayerBattles : Dictionary<int, DData>
	{
		public DData Get(int type) => TryGetValue(type, out DData battle) ? battle : null;
	}
}
