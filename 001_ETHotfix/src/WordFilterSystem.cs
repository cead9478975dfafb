using ETModel;

namespace ETHotfix
{
	public static class WordFilterSystem
	{
		/// <summary>
		/// Replaces the sensitive words with args.list; answers {count, list}.
		/// </summary>
		public static ETTask<DData> CMD_A2M_LOAD_WORD_FILTER(WordFilterComponent self, DData args)
		{
			self.Words = args.QueryStringList("list") ?? new List<string>();
			return ETTask<DData>.FromResult(new DData("count", self.Words.Count, "list", self.Words.ToList()));
		}
	}
}
