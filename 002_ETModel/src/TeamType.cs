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

		/// <summary>
		/// The team that guards the role for others to challenge (守卫阵容), and the type of robot
		/// team records.
		/// </summary>
		GuardUp = 3,
		Robot = 100,
	}

	public class TeamConfig : IConfig
	{
		/// <summary>
		/// The team number of a team type.
		/// </summary>
		public static int GetTeam(TeamType teamType) => (int)teamType;
	}
}

namespace ETModel
{
	/// <summary>
	/// The teams of TeamConfig: Name, Shape and the units by slot (SlotInfos [{Slot, UnitId}]).
	/// </summary>
	[ConfigAttribute(-1073741568)]
	public class TeamConfigCategory : ACategory<TeamConfig>
	{
		public static TeamConfigCategory Instance;

		public override Type ConfigType => typeof(TeamConfig);

		public override string ConfigFile => "TeamConfig";

		public override void EndInit() => Instance = this;

		/// <summary>
		/// The team's battle record as a team of the type, with no actor.
		/// </summary>
		public DData GetFullTeam(int teamId, TeamType type)
		{
			TeamConfig config = Get(teamId);
			return new DData("Name", config.QueryString("Name") ?? "", "ActorId", 0L, "IsRobot", false,
				"team", new DData("Shape", config.QueryInt("Shape"), "TeamType", (int)type, "SlotInfos", DDataHelper.CopyData(new DData("l", config.QueryDataList("SlotInfos") ?? new List<DData>())).QueryDataList("l")));
		}
	}
}
