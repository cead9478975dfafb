namespace ETModel
{
	/// <summary>
	/// An engram forge item (印记) of the role, {id: its class}.
	/// </summary>
	public class EngramForgeItemEns
	{
		private readonly DData data;

		public EngramForgeItemEns(DData data)
		{
			this.data = data;
		}

		public int ClassId => data.QueryInt("id");
	}

	/// <summary>
	/// The role's engram forge items by IID (profile field "engramItems").
	/// </summary>
	public class RoleEngramForgeItems
	{
		private readonly PlayerProfile profile;

		public RoleEngramForgeItems(PlayerProfile profile)
		{
			this.profile = profile;
		}

		public EngramForgeItemEns Get(long iid) => profile.GetData("engramItems")?.QueryData(iid.ToString()) is DData item ? new EngramForgeItemEns(item) : null;
	}

	public partial class Role
	{
		public RoleEngramForgeItems EngramForgeItems => new RoleEngramForgeItems(Profile);

		/// <summary>
		/// The role's engram forge, {level} (profile field "engramForge").
		/// </summary>
		public DData EngramForgeInfo => Profile.GetData("engramForge") ?? new DData();
	}

	/// <summary>
	/// An engram forge skill slot (Id) and the forge Level that opens it.
	/// </summary>
	public class EngramForgeCustomConfig : IConfig
	{
		public int Level => QueryInt("Level");
	}

	[ConfigAttribute(-1073741568)]
	public class EngramForgeCustomConfigCategory : ACategory<EngramForgeCustomConfig>
	{
		public static EngramForgeCustomConfigCategory Instance;

		public override Type ConfigType => typeof(EngramForgeCustomConfig);

		public override string ConfigFile => "EngramForgeCustomConfig";

		public override void EndInit() => Instance = this;

		public bool IsSlotActive(DData info, int slot) => Get(slot) is EngramForgeCustomConfig config && info.QueryInt("level") >= config.Level;
	}
}
