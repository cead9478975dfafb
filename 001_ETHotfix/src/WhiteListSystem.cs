using ETModel;

namespace ETHotfix
{
	public static class WhiteListSystem
	{
		/// <summary>
		/// Replaces the whitelist with the accounts in args.list; answers {count, list}.
		/// </summary>
		public static ETTask<DData> CMD_A2M_LOAD_WHITELIST(WhiteListComponent self, DData args)
		{
			self.Accounts = new HashSet<string>(args.QueryStringList("list") ?? new List<string>());
			return ETTask<DData>.FromResult(new DData("count", self.Accounts.Count, "list", self.Accounts.ToList()));
		}
	}
}
