namespace ETModel
{
	/// <summary>
	/// The rank boards this game server writes through Api.Rank (25 trial tower single, 26 trial
	/// tower all, 30 world tree), each held as its top members: read from Redis on Awake and again
	/// on Load.
	/// </summary>
	public class RankComponent : Component
	{
		public const int TopCount = 100;

		public static readonly int[] BoardIds = { 25, 26, 30 };

		/// <summary>
		/// The top members of each board by board id, first place first.
		/// </summary>
		public readonly Dictionary<int, RankMember[]> Boards = new Dictionary<int, RankMember[]>();

		public void Awake()
		{
			this.Load();
		}

		public void Load()
		{
			this.LoadAsync().Coroutine();
		}

		private async ETTask LoadAsync()
		{
			foreach (int id in BoardIds)
			{
				var top = await Redis.USER.SortedSetRangeDescendingAsync(RedisConst.GenerateKey("rank", id.ToString()), TopCount);
				this.Boards[id] = top.Select((e, i) => new RankMember { Guid = e.member, Rank = i + 1, Score = (int)e.score }).ToArray();
			}
		}
	}
}
