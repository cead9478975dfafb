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
	}
}
