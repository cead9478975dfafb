namespace ETModel
{
	[ObjectSystem]
	public class PlayerAwakeSystem : AwakeSystem<Player, Role>
	{
		public override void Awake(Player self, Role role)
		{
			self.Awake(role);
		}
	}

	/// <summary>
	/// An online role: a component of the client's session, so it goes when the client goes (or,
	/// from PlayerComponent.GetOrLoad, an offline role with no session).
	/// </summary>
	public partial class Player : Component
	{
		/// <summary>
		/// Extra messages for the reply to the command being run.
		/// </summary>
		private readonly List<DData> extraMessages = new List<DData>();

		public Role Role { get; private set; }

		public string Guid => Role.Guid;

		public long UID { get; private set; }

		public PlayerProfile Profile => Role.Profile;

		public TrialTowerInfo TrialTowerInfo => new TrialTowerInfo(Profile);

		public HeroPoetryInfo HeroPoetryInfo => new HeroPoetryInfo(Profile);

		public DiceMapInfo DiceMapInfo => new DiceMapInfo(Profile);
		public AbyssInfo AbyssInfo => new AbyssInfo(Profile);

		public int TotalPassLevel => Profile.TotalPassLevel;

		public bool IsConnected => !IsDisposed;

		/// <summary>
		/// Whether the login has loaded the role fully.
		/// </summary>
		public bool Initialized { get; set; }

		public Session Session => (Session)Parent;

		public void Awake(Role role)
		{
			Role = role;
			role.Player = this;
			UID = RadixHelper.UID(role.Guid);
			if (Parent is Session)
			{
				PlayerComponent.Instance.Add(this);
			}
		}

		public void GiveBonus(int classId, int amount, string reason) => Role.GiveBonus(classId, amount, reason);

		public void GiveBonus(List<BonusInfo> bonus, string reason) => Role.GiveBonus(bonus, reason);

		public long GetItemNum(int itemId) => Role.GetItemNum(itemId);

		public bool CostItem(int itemId, long amount, string reason, bool check) => Role.CostItem(itemId, amount, reason, check);

		public void AddExtraMessage(int type, long value)
		{
			extraMessages.Add(new DData("type", type, "value", value));
		}

		/// <summary>
		/// The extra messages added since the last call.
		/// </summary>
		public List<DData> TakeExtraMessages()
		{
			var messages = new List<DData>(extraMessages);
			extraMessages.Clear();
			return messages;
		}

		/// <summary>
		/// Whether the role takes push notices of this type: bit type of the profile's "pns" opts out.
		/// </summary>
		public bool CheckPushNotificationSave(int type) => !BitsHelper.CheckBit(Profile.GetInt("pns"), type);

		public void Send(int type, DData data)
		{
			Session.Send(new G2C_Push { Type = type, Data = data.ToBytes() });
		}

		protected override void OnDisposed()
		{
			PlayerComponent.Instance?.Remove(this);
			base.OnDisposed();
		}
	}

	/// <summary>
	/// The online players by UID.
	/// </summary>
	public class PlayerComponent : SingleComponent<PlayerComponent>
	{
		private readonly Dictionary<long, Player> players = new Dictionary<long, Player>();

		public Player Get(long uid) => players.TryGetValue(uid, out Player player) ? player : null;

		/// <summary>
		/// A second login of the same role closes the first one's connection.
		/// </summary>
		public void Add(Player player)
		{
			Player old = Get(player.UID);
			players[player.UID] = player;
			if (old != null)
			{
				old.Session.Network.Remove(old.Session.InstanceId);
			}
		}

		public void Remove(Player player)
		{
			if (Get(player.UID) == player)
			{
				players.Remove(player.UID);
			}
		}

		/// <summary>
		/// Runs action on the role of every online player; a failure is logged under name and the
		/// others still run.
		/// </summary>
		public void BroadcastAction(Action<Role> action, string name)
		{
			foreach (Player player in players.Values.ToArray())
			{
				try
				{
					action(player.Role);
				}
				catch (Exception e)
				{
					Log.Error($"{name}: {e}");
				}
			}
		}

		/// <summary>
		/// The online player of uid, or else the role loaded from Redis as a player without a
		/// session (not kept here), saved once its load (RoleLoadSystem) has run; null when nothing
		/// of the role is stored.
		/// </summary>
		public async ETTask<Player> GetOrLoad(long uid)
		{
			Player player = Get(uid);
			if (player != null)
			{
				return player;
			}
			Role role = await Role.LoadAsync(RadixHelper.Guid(uid));
			if (role.ExportToDbase().All(kv => ((DData)kv.Value).Count == 0))
			{
				return null;
			}
			await ETHotfix.RoleLoadSystem.Load(role);
			await role.SaveAsync();
			return Get(uid) ?? ComponentFactory.Create<Player, Role>(role);
		}

		/// <summary>
		/// Pushes {type, data} to the role's client when it is online.
		/// </summary>
		public void Send(string guid, int type, DData data)
		{
			Get(RadixHelper.UID(guid))?.Send(type, data);
		}
	}

	public static class RadixHelper
	{
		/// <summary>
		/// A role guid is its UID written in base 36.
		/// </summary>
		public static long UID(string guid)
		{
			long uid = 0;
			foreach (char c in guid.ToLowerInvariant())
			{
				int digit = c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'z' ? c - 'a' + 10 : throw new FormatException($"bad guid {guid}");
				uid = checked(uid * 36 + digit);
			}
			return uid;
		}

		/// <summary>
		/// The app id of the server a UID was made on (IdGenerater's top bits).
		/// </summary>
		public static int AppId(long uid) => (int)(uid >> 47);

		/// <summary>
		/// The app id of the server a role or legion guid was made on.
		/// </summary>
		public static int AppId(string guid) => AppId(UID(guid));

		/// <summary>
		/// The guid of a UID, in lower case.
		/// </summary>
		public static string Guid(long uid)
		{
			string guid = "";
			do
			{
				guid = "0123456789abcdefghijklmnopqrstuvwxyz"[(int)(uid % 36)] + guid;
				uid /= 36;
			}
			while (uid > 0);
			return guid;
		}
	}

	/// <summary>
	/// The listener for game clients.
	/// </summary>
	public class NetworkOuterComponent : NetworkComponent
	{
	}

	[ObjectSystem]
	public class NetworkOuterComponentAwakeSystem : AwakeSystem<NetworkOuterComponent, string>
	{
		public override void Awake(NetworkOuterComponent self, string address)
		{
			self.Awake(address);
		}
	}
}
