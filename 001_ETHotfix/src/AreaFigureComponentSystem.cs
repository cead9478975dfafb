using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// A figure is the power of one fun (function) of one owner (cls, id); an owner's figures are
	/// kept in the Redis hash figures:{cls}:{id} (fun -> power) and, once loaded, in the component.
	/// </summary>
	public static class AreaFigureComponentSystem
	{
		private static string Owner(DData args) => args.QueryString("cls") + ":" + args.QueryString("id");

		/// <summary>
		/// Loads (cls,fun,id): the figures in memory, else read from Redis into memory.
		/// </summary>
		public static async ETTask<DData> CMD_AS2AS_LOAD_FIGURES(AreaFigureComponent self, DData args)
		{
			string owner = Owner(args);
			if (!self.Figures.TryGetValue(owner, out DData figures))
			{
				figures = await LoadAsync(self, owner);
			}
			return Reply(args, figures);
		}

		/// <summary>
		/// Queries (cls,fun,id) from memory only; an owner not loaded has no figures.
		/// </summary>
		public static ETTask<DData> CMD_G2AS_QUERY_FIGURES(AreaFigureComponent self, DData args)
		{
			return ETTask<DData>.FromResult(Reply(args, self.Figures.GetValueOrDefault(Owner(args)) ?? new DData()));
		}

		/// <summary>
		/// Reloads (id, cls) from Redis, the latest copy, whatever memory holds.
		/// </summary>
		public static async ETTask<DData> CMD_AS2AS_REFRESH_LATEST_FIGURES(AreaFigureComponent self, DData args)
		{
			return Reply(args, await LoadAsync(self, Owner(args)));
		}

		public static ETTask<DData> CMD_G2AS_REFRESH_LATEST_FIGURES(AreaFigureComponent self, DData args)
		{
			return CMD_AS2AS_REFRESH_LATEST_FIGURES(self, args);
		}

		/// <summary>
		/// Stores power for (cls,fun,id).
		/// </summary>
		public static ETTask MSG_AS2AS_FIGURES_DIRTY(AreaFigureComponent self, DData args)
		{
			return SaveAsync(self, Owner(args), args.QueryString("fun"), args.QueryLong("power"));
		}

		/// <summary>
		/// Stores power for tag "cls:fun:id".
		/// </summary>
		public static ETTask MSG_G2AS_SYNC_FIGURES(AreaFigureComponent self, DData args)
		{
			string[] tag = args.QueryString("tag").Split(':', 3);
			return SaveAsync(self, tag[0] + ":" + tag[2], tag[1], args.QueryLong("power"));
		}

		private static async ETTask<DData> LoadAsync(AreaFigureComponent self, string owner)
		{
			var figures = new DData();
			foreach (var kv in await Redis.USER.GetHashAllAsync(RedisConst.GenerateKey("figures", owner)))
			{
				figures.SetLong(kv.Key, long.Parse(kv.Value));
			}
			self.Figures[owner] = figures;
			return figures;
		}

		/// <summary>
		/// Memory holds the owner only once loaded, so a figure written before that waits in Redis.
		/// </summary>
		private static async ETTask SaveAsync(AreaFigureComponent self, string owner, string fun, long power)
		{
			self.Figures.GetValueOrDefault(owner)?.SetLong(fun, power);
			await Redis.USER.SafeSetHashAsync(RedisConst.GenerateKey("figures", owner), fun, power.ToString());
		}

		/// <summary>
		/// {cls, id, fun, power, figures}: power is that of fun, figures every fun of the owner.
		/// </summary>
		private static DData Reply(DData args, DData figures)
		{
			string fun = args.QueryString("fun");
			return new DData("cls", args.QueryString("cls"), "id", args.QueryString("id"), "fun", fun, "power", fun == null ? 0 : figures.QueryLong(fun), "figures", new DData(figures));
		}
	}
}
