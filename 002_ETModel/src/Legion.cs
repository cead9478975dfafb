namespace ETModel
{
	/// <summary>
	/// A legion (军团), the master copy on its home server: its profile and members are the Redis
	/// hashes legion:{guid}:profile and legion:{guid}:members.
	/// </summary>
	public class Legion : GameplayDomain
	{
		public class SaveKey
		{
			public const string Profile = "profile";
			public const string Members = "members";
			public static readonly string[] All = { Profile, Members };
		}

		public string Guid { get; private set; }

		public LegionProfile Profile;

		public LegionMemberContainer Members;

		public string Name => Profile.Name;

		/// <summary>
		/// Whether this is the authoritative copy, the one its home server keeps.
		/// </summary>
		public bool IsMaster => LegionComponent.Instance?.GetLegion(Guid) == this;

		protected override string[] DataKeys => SaveKey.All;

		public Legion() : base(nameof(Legion))
		{
		}

		/// <summary>
		/// The saved legion, or an empty one (no name) when nothing of it is stored. On its home
		/// server the copy is kept by LegionComponent and handed out again.
		/// </summary>
		public static async ETTask<Legion> LoadAsync(string guid)
		{
			if (LegionComponent.Instance?.GetLegion(guid) is Legion loaded)
			{
				return loaded;
			}
			var legion = new Legion { Guid = guid };
			await legion.LoadSectionsAsync(RedisConst.GenerateKey("legion", guid));
			if (LegionComponent.Instance != null && IsHome(guid))
			{
				return LegionComponent.Instance.Legions.TryAdd(guid, legion) ? legion : LegionComponent.Instance.Legions[guid];
			}
			return legion;
		}

		public LegionMember GetMember(string guid) => Members.Query(guid) as LegionMember;

		/// <summary>
		/// Whether the legion was made on this server: its guid is a UID of this app (at most 12
		/// base 36 digits).
		/// </summary>
		public static bool IsHome(string guid) => guid.Length <= 12 && guid.All(char.IsAsciiLetterOrDigit) && RadixHelper.AppId(guid) == App.AppId;

		protected override void Import(DData data)
		{
			Profile = AddDObject(new LegionProfile(this, data));
			Members = AddDContainer(new LegionMemberContainer(this, data));
		}

		/// <summary>
		/// The role joins now; the caller saves the role. On its home server the legion is saved
		/// with the change (WandengGameBridge.Member); elsewhere the caller saves it.
		/// </summary>
		public void Join(Role role)
		{
			var member = (LegionMember)Members.New(role.Guid, null);
			member.JoinTime = DateMgr.Game.Now;
			member.Dist = App.DistId;
			role.Legion.Guid = Guid;
			ETHotfix.WandengGameBridge.Member(this, role.Guid, true);
		}

		/// <summary>
		/// The role leaves; the caller saves the role. On its home server the legion is saved with
		/// the change (WandengGameBridge.Member); elsewhere the caller saves it.
		/// </summary>
		public void Leave(Role role)
		{
			Members.Remove(role.Guid);
			role.Legion.Guid = null;
			role.Legion.QuitTime = DateMgr.Game.Now;
			ETHotfix.WandengGameBridge.Member(this, role.Guid, false);
		}
	}

	public class LegionProfile : AGameplayObject
	{
		public override string DataKey => Legion.SaveKey.Profile;

		public string Name
		{
			get => GetString("name");
			set => SetString("name", value);
		}

		public int Icon
		{
			get => GetInt("icon");
			set => SetInt("icon", value);
		}

		/// <summary>
		/// When the legion was founded; 0 when not kept.
		/// </summary>
		public long CreateTime => GetLong("createTime");

		public LegionProfile(DDomain domain, DData db = null) : base(domain, db)
		{
		}

		/// <summary>
		/// The public profile: every stored field (name, icon, ...).
		/// </summary>
		public DData GetDData() => Export();
	}

	/// <summary>
	/// The members by role guid.
	/// </summary>
	public class LegionMemberContainer : AGameplayContainer
	{
		public override string DataKey => Legion.SaveKey.Members;

		public LegionMemberContainer(DDomain domain, DData db = null) : base(domain, db)
		{
		}

		protected override DEntity DefaultCreateChildEntity(string index, bool isDirty, DData entityDB)
		{
			return new LegionMember(this, index, entityDB, isDirty);
		}
	}

	public class LegionMember : AGameplayEntity
	{
		/// <summary>
		/// The member's role guid.
		/// </summary>
		public string Guid => m_Index;

		public long JoinTime
		{
			get => GetLong("joinTime");
			set => SetLong("joinTime", value);
		}

		/// <summary>
		/// The dist of the member's game server.
		/// </summary>
		public int Dist
		{
			get => GetInt("dist");
			set => SetInt("dist", value);
		}

		public LegionMember(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
		{
		}
	}

	/// <summary>
	/// The role's side of its legion, kept in its profile: Guid is the legion it is in.
	/// </summary>
	public class RoleLegion
	{
		private readonly PlayerProfile profile;

		public RoleLegion(PlayerProfile profile)
		{
			this.profile = profile;
		}

		public string Guid
		{
			get => profile.GetString("legion");
			set => profile.SetString("legion", value);
		}

		public bool IsJoin => !string.IsNullOrEmpty(Guid);

		/// <summary>
		/// When the role last left a legion.
		/// </summary>
		public long QuitTime
		{
			get => profile.GetLong("legionQuit");
			set => profile.SetLong("legionQuit", value);
		}
	}

	/// <summary>
	/// The legions whose home server this is, by guid: the stored ones loaded at the start
	/// (LegionSystem.LoadAsync), a new one as Legion.LoadAsync first loads it.
	/// </summary>
	public class LegionComponent : SingleComponent<LegionComponent>
	{
		public Dictionary<string, Legion> Legions = new Dictionary<string, Legion>();

		public Legion GetLegion(string guid) => guid != null && Legions.TryGetValue(guid, out Legion legion) ? legion : null;
	}

	public partial class Role
	{
		public RoleLegion Legion => new RoleLegion(Profile);
	}
}
