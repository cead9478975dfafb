using ETModel;

namespace ETHotfix
{
	[ObjectSystem]
	public class DestinyArenaCupMatchComponentAwakeSystem : AwakeSystem<DestinyArenaCupMatchComponent>
	{
		public override void Awake(DestinyArenaCupMatchComponent self)
		{
			DestinyArenaCupMatchSystem.LoadAsync(self).Coroutine();
		}
	}

	/// <summary>
	/// The game side of 天神异域杯, as CupMatchSystem's of 全服杯赛: the role keeps its standing and the
	/// rounds whose vote result was paid in its profile under "destinycup" (cup {ver, no, score,
	/// wins, votes}).
	/// </summary>
	public static class DestinyArenaCupMatchSystem
	{
		private const string PartKey = "destinycup";
		private const string VersionKey = "destinycupmatch";

		public static async ETTask LoadAsync(DestinyArenaCupMatchComponent self)
		{
			self.Version = await CupMatchSystem.LoadVersion(VersionKey);
		}

		/// <summary>
		/// 17206: the center's standing of a member after a round.
		/// </summary>
		public static ETTask MSG_CS2G_ZONEDESTINYARENACUP_SYNC_REMOTE(DestinyArenaCupMatchComponent self, DData args) => CupMatchSystem.SyncRemote(PartKey, self.Version, args);

		/// <summary>
		/// 17210 投票结果: pays args.move of the vote item for round args.ssid once a cup.
		/// </summary>
		public static ETTask<DData> CMD_CS2G_ZONEDESTINYARENACUP_VOTE(DestinyArenaCupMatchComponent self, Role role, string me, DData args) => CupMatchSystem.VoteResult(PartKey, self.Version, role, args);

		/// <summary>
		/// 17215: a new cup; the roles' parts of the old one are stale from now on.
		/// </summary>
		public static async ETTask MSG_CS2G_ZONEDESTINYARENACUP_RESET(DestinyArenaCupMatchComponent self, DData args)
		{
			self.Version = await CupMatchSystem.SaveVersion(VersionKey, args);
		}
	}
}
