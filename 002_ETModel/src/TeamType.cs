namespace ETModel
{
	/// <summary>
	/// The kind of a role's team; its values come with the team features that name them.
	/// </summary>
	public enum TeamType
	{
	}

	public class TeamConfig : IConfig
	{
		/// <summary>
		/// The team number of a team type.
		/// </summary>
		public static int GetTeam(TeamType teamType) => (int)teamType;
	}
}
