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

		protected override string[] DataKeys => SaveKey.All;

		public Legion() : base(nameof(Legion))
		{
		}

		/// <summary>
		/// The saved legion, or an empty one (no name) when nothing of it is stored.
		/// </summary>
		public static async ETTask<Legion> LoadAsync(string guid)
		{
			var legion = new Legion { Guid = guid };
			await legion.LoadSectionsAsync(RedisConst.GenerateKey("legion", guid));
			return legion;
		}

		protected override void Import(DData data)
		{
			Profile = AddDObject(new LegionProfile(this, data));
			Members = AddDContainer(new LegionMemberContainer(this, data));
		}

		/// <summary>
		/// The role joins now; the caller saves the legion and the role.
		/// </summary>
		public void Join(Role role)
		{
			((LegionMember)Members.New(role.Guid, null)).JoinTime = DateMgr.Game.Now;
			role.Legion.Guid = Guid;
		}

		/// <summary>
		/// The role leaves; the caller saves the legion and the role.
		/// </summary>
		public void Leave(Role role)
		{
			Members.Remove(role.Guid);
			role.Legion.Guid = null;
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

		public LegionProfile(DDomain domain, DData db = null) : base(domain, db)
		{
		}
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
		public long JoinTime
		{
			get => GetLong("joinTime");
			set => SetLong("joinTime", value);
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
	}

	public partial class Role
	{
		public RoleLegion Legion => new RoleLegion(Profile);
	}
}
