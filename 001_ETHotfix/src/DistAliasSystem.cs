using ETModel;

namespace ETHotfix
{
	public static class DistAliasSystem
	{
		/// <summary>
		/// Replaces the aliases with args.alias {"aliasDist": dist, ...}; answers {count, alias}.
		/// </summary>
		public static ETTask<DData> CMD_A2M_LOAD_DIST_ALIAS(DistAliasComponent self, DData args)
		{
			DData alias = args.QueryData("alias") ?? new DData();
			self.Alias = alias.ToDictionary(kv => int.Parse(kv.Key), kv => alias.QueryInt(kv.Key));
			return ETTask<DData>.FromResult(new DData("count", self.Alias.Count, "alias", alias));
		}
	}
}
