using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// The members of the rank board type (sub-board stype when above 0) whose score lies from
	/// "from" to "to", the highest first: {list[{guid, score}]}.
	/// </summary>
	public sealed class CMD_G2CS_RANK_QUERY_RANGE_BY_SCORE : AInnerCommand
	{
		public const int MaxCount = 100;

		public override ushort MsgID => IMSGID.CMD_G2CS_RANK_QUERY_RANGE_BY_SCORE;

		public override async ETTask<DData> Handle(DData args)
		{
			string key = RedisConst.GenerateKey("rank", args.QueryInt("type").ToString());
			if (args.QueryInt("stype") > 0)
			{
				key = RedisConst.GenerateKey(key, args.QueryInt("stype").ToString());
			}
			var list = new List<DData>();
			foreach (var (member, score) in await Redis.USER.SortedSetRangeByScoreAsync(key, args.QueryLong("from"), args.QueryLong("to"), MaxCount))
			{
				list.Add(new DData("guid", member, "score", (long)score));
			}
			return new DData("list", list);
		}
	}
}
