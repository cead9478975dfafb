using ETModel;

/// <summary>
/// Server-wide services reached from the game logic.
/// </summary>
public static class Api
{
	/// <summary>
	/// Rank boards, kept as Redis sorted sets "rank:{rankId}" or "rank:{rankId}:{subKey}"; a higher
	/// score ranks first and a member keeps its best score.
	/// </summary>
	public static class Rank
	{
		private static string Key(int rankId) => RedisConst.GenerateKey("rank", rankId.ToString());

		private static string Key(int rankId, int subKey) => RedisConst.GenerateKey(Key(rankId), subKey.ToString());

		public static ETTask TryInsertAsync(int rankId, string guid, long score)
		{
			return Redis.USER.SortedSetAddGreaterAsync(Key(rankId), guid, score);
		}

		public static ETTask TryInsertAsync(int rankId, int subKey, string guid, int score)
		{
			return Redis.USER.SortedSetAddGreaterAsync(Key(rankId, subKey), guid, score);
		}

		/// <summary>
		/// Inserts without waiting; a failure is logged.
		/// </summary>
		public static void TryInsert(Role role, int rankId, long score)
		{
			TryInsertAsync(rankId, role.Guid, score).Coroutine();
		}

		public static async ETTask<int> CountAsync(int rankId, int subKey)
		{
			return (int)await Redis.USER.SortedSetLengthAsync(Key(rankId, subKey));
		}

		/// <summary>
		/// The member's place from 1 (the first is 1); 0 when not on the board.
		/// </summary>
		public static async ETTask<int> QueryIndexAsync(int rankId, int subKey, string guid)
		{
			long? rank = await Redis.USER.SortedSetRankDescendingAsync(Key(rankId, subKey), guid);
			return rank.HasValue ? (int)rank.Value + 1 : 0;
		}
	}

	/// <summary>
	/// The center (zone) server of this game server.
	/// </summary>
	public static class Zone
	{
		/// <summary>
		/// This program's inner address as other servers reach it.
		/// </summary>
		public static string InnerIPPort => Game.Scene.GetComponent<NetworkComponent>().ListenEndPoint.ToString();

		/// <summary>
		/// Sends a command to the zone's center server: App.ZoneAddress, or this program itself
		/// when that is unset (AllServer runs the center role too).
		/// </summary>
		public static ETTask<DData> SendZone(ushort msgId, DData args)
		{
			return InnerCommand.Send(App.ZoneAddress ?? InnerIPPort, msgId, args);
		}

		/// <summary>
		/// Sends a command to the center server of this game server's zone for an activity started
		/// at start; null when it has none.
		/// </summary>
		public static ETTask<DData> SendZone(long start, ushort msgId, DData args)
		{
			CrossServerConfig zone = App.GameServerConfig?.GetZoneServer(start);
			return zone == null ? ETTask<DData>.FromResult(null) : SendZone(zone, msgId, args);
		}

		public static ETTask<DData> SendZone(CrossServerConfig zone, int msgId, DData args)
		{
			return InnerCommand.Send(zone.InnerIPPort, (ushort)msgId, args);
		}

		/// <summary>
		/// Whether this program coordinates the zone's activities, those started at start among
		/// them: it runs the center server role.
		/// </summary>
		public static bool IsWorking(long start) => App.AppType.Is(AppType.CenterServer);
	}

	/// <summary>
	/// Players' public looks, read from their profiles: n name, ic icon, hf frame, tl title, mpw
	/// best power, dist the dist of their game server.
	/// </summary>
	public static class Figure
	{
		private static readonly string[] fields = { "name", "icon", "frame", "title", "maxPower" };

		/// <summary>
		/// Calls apply with each item and the figure of the player guidOf names, null for a player
		/// nothing is stored of.
		/// </summary>
		public static async ETTask ResolveAsync(List<DData> items, Func<DData, string> guidOf, Action<DData, DData> apply)
		{
			var figures = new Dictionary<string, DData>();
			foreach (DData item in items)
			{
				string guid = guidOf(item);
				if (!figures.TryGetValue(guid, out DData figure))
				{
					List<string> values = await Redis.USER.GetMultiHashAsync(RedisConst.GenerateKey(guid, Role.SaveKey.Profile), fields);
					figure = values.All(v => v == null) ? null : new DData("n", Value(values[0]) ?? "", "ic", Value(values[1]) ?? 0L, "hf", Value(values[2]) ?? 0L,
						"tl", Value(values[3]) ?? 0L, "mpw", Value(values[4]) ?? 0L, "dist", GameServerConfigCategory.Instance?.Get(RadixHelper.AppId(guid))?.Dist ?? 0);
					figures[guid] = figure;
				}
				apply(item, figure);
			}
		}

		private static object Value(string json) => json == null ? null : DData.RestoreJsonValue(json);
	}

	public static class Player
	{
		/// <summary>
		/// The battle record of the player's team of that type, null when nothing of the player is
		/// stored.
		/// </summary>
		public static async ETTask<DData> GetTeamAsync(string guid, TeamType type)
		{
			ETModel.Player player = await PlayerComponent.Instance.GetOrLoad(RadixHelper.UID(guid));
			return player?.GetBattleTeamDb(type, 60);
		}
	}
}
