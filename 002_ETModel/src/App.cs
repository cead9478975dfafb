namespace ETModel
{
	/// <summary>
	/// Every server role; one process runs one or more of them. The bits of Game (8), CenterServer
	/// (30) and Robot (31) are those the config tables' ConfigAttribute masks name.
	/// </summary>
	[Flags]
	public enum AppType
	{
		None = 0,
		Manager = 1,
		Admin = 1 << 1,
		Login = 1 << 2,
		DB = 1 << 3,
		AreaServer = 1 << 4,
		Battle = 1 << 5,
		Game = 1 << 8,
		CenterServer = 1 << 30,
		Robot = 1 << 31,
		AllServer = Manager | Admin | Login | DB | AreaServer | Battle | Game | CenterServer | Robot,
	}

	public static class AppTypeHelper
	{
		public static bool Is(this AppType a, AppType b) => (a & b) != 0;
	}

	public class Settings
	{
		public bool DisableGooglePush;
	}

	public class Options
	{
		public Settings Settings = new Settings();
	}

	/// <summary>
	/// The process's start options, read from --Key=Value arguments.
	/// </summary>
	public static class App
	{
		public static AppType AppType = AppType.AllServer;
		public static int AppId = 1;
		public static int DistId = 1;
		public static string InnerAddress = "127.0.0.1:20001";
		public static string OuterAddress = "127.0.0.1:20002";
		public static List<string> HttpUrls = new List<string>();
		public static string Redis = "127.0.0.1:6379";
		public static string ZoneAddress;
		public static string ConfigDir = "Config";
		/// <summary>
		/// The publisher whose role repairs this server runs: Hive, JP, or None.
		/// </summary>
		public static string Publisher = "None";
		public static bool Debug;
		public static bool EnableHttpTrace;
		public static bool EnableHttpProfiler;
		public static Options Options = new Options();

		public static AppConfig Config { get; } = new AppConfig();

		/// <summary>
		/// This game server's row of the server list.
		/// </summary>
		public static GameServerConfig GameServerConfig => GameServerConfigCategory.Instance?.Get(AppId);

		/// <summary>
		/// The start of the game day this game server opened on.
		/// </summary>
		public static long OpenDayTime => DateMgr.Game.GetDayStartTime(GameServerConfig?.OpenTime ?? 0);

		private static string webAdminUrl;

		/// <summary>
		/// Base URL of the web admin backend; unset, this program's first HttpUrls plus the
		/// stand-in's root "webadmin/".
		/// </summary>
		public static string WebAdminUrl
		{
			get => webAdminUrl ?? (HttpUrls.Count > 0 ? HttpUrls[0] + "webadmin/" : null);
			set => webAdminUrl = value;
		}

		public static bool DebugTrue() => Debug;

		public static void Parse(string[] args)
		{
			foreach (string arg in args)
			{
				int eq = arg.IndexOf('=');
				if (!arg.StartsWith("--") || eq < 0)
				{
					throw new ArgumentException($"bad option: {arg}, expected --Key=Value");
				}
				string key = arg.Substring(2, eq - 2);
				string value = arg.Substring(eq + 1);
				switch (key)
				{
					case nameof(AppType):
						AppType = Enum.Parse<AppType>(value.Replace('|', ','));
						break;
					case nameof(AppId):
						AppId = int.Parse(value);
						break;
					case nameof(DistId):
						DistId = int.Parse(value);
						break;
					case nameof(InnerAddress):
						InnerAddress = value;
						break;
					case nameof(OuterAddress):
						OuterAddress = value;
						break;
					case nameof(HttpUrls):
						HttpUrls = value.Split(';', StringSplitOptions.RemoveEmptyEntries).ToList();
						break;
					case nameof(Redis):
						Redis = value;
						break;
					case nameof(ConfigDir):
						ConfigDir = value;
						break;
					case nameof(Debug):
						Debug = bool.Parse(value);
						break;
					case nameof(ZoneAddress):
						ZoneAddress = value;
						break;
					case nameof(Publisher):
						Publisher = value;
						break;
					case nameof(WebAdminUrl):
						WebAdminUrl = value;
						break;
					default:
						throw new ArgumentException($"unknown option: {key}");
				}
			}
		}
	}
}
