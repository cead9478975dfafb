namespace ETModel
{
	/// <summary>
	/// A game server (Id = its app id) of dist Dist, open since OpenTime unless Disable, in the zone
	/// of the cross server CrossServer. InnerIPPort is its inner address; blank, this program's own
	/// (AllServer runs every server kind).
	/// </summary>
	public class GameServerConfig : IConfig
	{
		public int Dist => QueryInt("Dist");

		public long OpenTime => QueryLong("OpenTime");

		public bool Disable => QueryBoolean("Disable");

		public string InnerIPPort => QueryString("InnerIPPort") is { Length: > 0 } address ? address : Api.Zone.InnerIPPort;

		public CrossServerConfig CrossServer => CrossServerConfigCategory.Instance?.Get(QueryInt("CrossServer"));

		/// <summary>
		/// The cross server whose zone the server is in for an activity started at start.
		/// </summary>
		public CrossServerConfig GetZoneServer(long start) => CrossServer;
	}

	/// <summary>
	/// A cross (center) server, Id; InnerIPPort as a game server's, blank: --ZoneAddress, else this
	/// program. Servers are the game servers of its zone by app id.
	/// </summary>
	public class CrossServerConfig : IConfig
	{
		public string InnerIPPort => QueryString("InnerIPPort") is { Length: > 0 } address ? address : App.ZoneAddress ?? Api.Zone.InnerIPPort;

		public Dictionary<int, GameServerConfig> Servers => GameServerConfigCategory.Instance.Values.Where(s => s.CrossServer == this).ToDictionary(s => s.Id);
	}

	public abstract class AServerConfigCategory<T> : ACategory<T> where T : IConfig
	{
	}

	[ConfigAttribute(-1)]
	public class GameServerConfigCategory : AServerConfigCategory<GameServerConfig>
	{
		public static GameServerConfigCategory Instance;

		public override Type ConfigType => typeof(GameServerConfig);

		public override string ConfigFile => "GameServerConfig";

		public override void EndInit() => Instance = this;
	}

	[ConfigAttribute(-1)]
	public class CrossServerConfigCategory : AServerConfigCategory<CrossServerConfig>
	{
		public static CrossServerConfigCategory Instance;

		public override Type ConfigType => typeof(CrossServerConfig);

		public override string ConfigFile => "CrossServerConfig";

		public override void EndInit() => Instance = this;
	}

	/// <summary>
	/// This server's rows of the server list: as a center server, the cross server of its app id.
	/// </summary>
	public class AppConfig
	{
		public CrossServerConfig CrossServer => CrossServerConfigCategory.Instance?.Get(App.AppId);
	}
}
