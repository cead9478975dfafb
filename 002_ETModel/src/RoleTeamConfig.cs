namespace ETModel
{
	/// <summary>
	/// A team a role may form (Id = its team number) in a group of teams of one feature, of the
	/// team type TeamType, with its rules: which units it bars (NoAssist reinforcements; with
	/// IsLimitNum NoArmor, NoTurret), its skill slots (CastleSkill, CollectSkill, EngramSkill when
	/// limited) and what may not be shared with another team of the group (the *Mutex flags).
	/// </summary>
	public class RoleTeamConfig : IConfig
	{
		public int Group => QueryInt("Group");
		public TeamType TeamType => (TeamType)QueryInt("TeamType");
		public bool PartMutex => QueryBoolean("PartMutex");
		public bool ShapeMutex => QueryBoolean("ShapeMutex");
		public bool SkillMutex => QueryBoolean("SkillMutex");
		public bool EngramMutex => QueryBoolean("EngramMutex");
		public bool NoAssist => QueryBoolean("NoAssist");
		public bool IsLimitNum => QueryBoolean("IsLimitNum");
		public bool NoArmor => QueryBoolean("NoArmor");
		public bool NoTurret => QueryBoolean("NoTurret");
		public bool IsLimitCastleSkill => QueryBoolean("IsLimitCastleSkill");
		public bool IsLimitCollectSkill => QueryBoolean("IsLimitCollectSkill");
		public int CastleSkill => QueryInt("CastleSkill");
		public int CollectSkill => QueryInt("CollectSkill");
		public int EngramSkill => QueryInt("EngramSkill");
	}

	[ConfigAttribute(-1073741568)]
	public class RoleTeamConfigCategory : ACategory<RoleTeamConfig>
	{
		public static RoleTeamConfigCategory Instance;

		public override Type ConfigType => typeof(RoleTeamConfig);

		public override string ConfigFile => "RoleTeamConfig";

		public override void EndInit() => Instance = this;

		/// <summary>
		/// The teams of the group, null when it has none.
		/// </summary>
		public List<RoleTeamConfig> GetConfigs(int group)
		{
			List<RoleTeamConfig> configs = Values.Where(c => c.Group == group).ToList();
			return configs.Count > 0 ? configs : null;
		}

		public RoleTeamConfig GetConfig(int no) => Get(no);
	}
}
