namespace ETModel
{
	/// <summary>
	/// The kind of a role's team; its values come with the team features that name them.
	/// </summary>
	public enum TeamType
	{
		/// <summary>
		/// The role's main team (主阵容).
		/// </summary>
		Main = 1,

		/// <summary>
		/// The challenge legion's team (挑战军团).
		/// </summary>
		CriticalStrikes = 5,

		/// <summary>
		/// The tactical trial's attack and defense teams (战术演习).
		/// </summary>
		TacticalTrialAttack = 31,
		TacticalTrialDefense = 32,
	}

	public class TeamConfig : IConfig
	{
		/// <summary>
		/// The team number of a team type.
		/// </summary>
		public static int GetTeam(TeamType teamType) => (int)teamType;
	}
}
