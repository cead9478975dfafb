using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// 战术演习 on the center server, over the record of the working run (ZTheme_TacticalTrial):
	/// each player (nick, its role guid) has an entry {nip (its info and defense as its game server
	/// gives it), level, group, score, wins, battles, match, battle, last, day, daily}. Matching at
	/// a level enters the player in that level's pool; a matched player battles its opponent and
	/// its game server submits the result. Errors: Activity_Over (no run), Data_Error,
	/// TacticalTrial_State, Battle_NotMatch, Reward_Claimed.
	/// </summary>
	public static class ZoneThemeTacticalTrialSystem
	{
		/// <summary>
		/// The caller's entry (made on first ask); a given nip replaces its info.
		/// </summary>
		public static ETTask<DData> CMD_G2CS_TACTICAL_TRIAL_INFO(ZoneThemeComponent self, DData args) => Run(self, args, (handler, nick, player) =>
		{
			SetNip(player, args);
			return player;
		});

		/// <summary>
		/// Enters the caller in the pool of args.level (with its group and nip) and matches it with
		/// args.op, a player of that pool, or else a random one: {level, target}. Refused while it
		/// battles, and when there is no such player (the caller stays in the pool).
		/// </summary>
		public static ETTask<DData> CMD_G2CS_TACTICAL_TRIAL_MATCH(ZoneThemeComponent self, DData args) => Run(self, args, (handler, nick, player) =>
		{
			if (player.QueryData("battle") != null)
			{
				return ResponseUtil.CommonError(Localize.TacticalTrial_State);
			}
			int level = args.QueryInt("level");
			SetNip(player, args);
			player.SetInt("level", level);
			player.SetInt("group", args.QueryInt("group"));
			player.Remove("match");
			List<string> pool = Pool(handler.Data, level, nick).ToList();
			string op = args.QueryString("op");
			string target = !string.IsNullOrEmpty(op) ? pool.FirstOrDefault(p => p == op) : pool.Count > 0 ? pool[Random.Shared.Next(pool.Count)] : null;
			if (target == null)
			{
				return ResponseUtil.CommonError(Localize.Battle_NotMatch);
			}
			player.SetData("match", new DData("nick", target, "level", level));
			return new DData("level", level, "target", Entry(handler.Data, target));
		});

		/// <summary>
		/// Up to 10 players of the pool of args.level other than the caller, the highest score
		/// first: {level, list}.
		/// </summary>
		public static ETTask<DData> CMD_G2CS_TACTICAL_TRIAL_LIST(ZoneThemeComponent self, DData args) => Run(self, args, (handler, nick, player) =>
		{
			int level = args.QueryInt("level");
			DData[] list = Pool(handler.Data, level, nick).Select(p => Entry(handler.Data, p)).OrderByDescending(e => e.QueryInt("score")).Take(10).ToArray();
			return new DData("level", level, "list", list);
		});

		/// <summary>
		/// The caller's record of today: {battles, wins {level: n}, targets {tid: hard}}.
		/// </summary>
		public static ETTask<DData> CMD_G2CS_TACTICAL_TRIAL_DAILY(ZoneThemeComponent self, DData args) => Run(self, args, (handler, nick, player) => Daily(player));

		/// <summary>
		/// Claims today's target args.tid once: reached with the activity's Targets[tid - 1] wins
		/// today at levels from args.diffi; the reply {tid, hard, diffi} tells the game server what
		/// it pays.
		/// </summary>
		public static ETTask<DData> CMD_G2CS_TACTICAL_TRIAL_TARGET(ZoneThemeComponent self, DData args) => Run(self, args, (handler, nick, player) =>
		{
			int[] targets = TacticalTrialConfig.GetActivity(handler.ID)?.Targets;
			int tid = args.QueryInt("tid");
			int diffi = args.QueryInt("diffi");
			DData daily = Daily(player);
			if (targets == null || tid < 1 || tid > targets.Length)
			{
				return ResponseUtil.CommonError(Localize.Data_Error);
			}
			if (daily.QueryData("targets").ContainsKey(tid.ToString()))
			{
				return ResponseUtil.CommonError(Localize.Reward_Claimed);
			}
			DData wins = daily.QueryData("wins");
			if (wins.Keys.Where(level => int.Parse(level) >= diffi).Sum(level => wins.QueryInt(level)) < targets[tid - 1])
			{
				return ResponseUtil.CommonError(Localize.Data_Error);
			}
			daily.QueryData("targets").SetInt(tid.ToString(), args.QueryInt("hard"));
			return new DData("tid", tid, "hard", args.QueryInt("hard"), "diffi", diffi);
		});

		/// <summary>
		/// Starts the caller's battle with its match: {sid, level, target}. Refused without a match
		/// or during a battle.
		/// </summary>
		public static ETTask<DData> CMD_G2CS_TACTICAL_TRIAL_BATTLE(ZoneThemeComponent self, DData args) => Run(self, args, (handler, nick, player) =>
		{
			DData match = player.QueryData("match");
			if (match == null || player.QueryData("battle") != null)
			{
				return ResponseUtil.CommonError(Localize.TacticalTrial_State);
			}
			long sid = IdGenerater.GenerateId();
			player.SetData("battle", new DData("sid", sid, "nick", match.QueryString("nick"), "level", match.QueryInt("level"), "time", DateMgr.Game.Now));
			return new DData("sid", sid, "level", match.QueryInt("level"), "target", Entry(handler.Data, match.QueryString("nick")));
		});

		/// <summary>
		/// Ends the caller's battle args.sid: a win (result 1) adds the battle's level to the score
		/// and a win at that level to today's; the match is over. Reply {sid, win, score, wins,
		/// battles, daily}; refused for another sid or no battle.
		/// </summary>
		public static ETTask<DData> CMD_G2CS_TACTICAL_TRIAL_RESULT(ZoneThemeComponent self, DData args) => Run(self, args, (handler, nick, player) =>
		{
			DData battle = player.QueryData("battle");
			if (battle == null || battle.QueryLong("sid") != args.QueryLong("sid"))
			{
				return ResponseUtil.CommonError(Localize.TacticalTrial_State);
			}
			bool win = args.QueryInt("result") == 1;
			int level = battle.QueryInt("level");
			DData daily = Daily(player);
			daily.AddInt("battles", 1);
			player.AddInt("battles", 1);
			if (win)
			{
				player.AddInt("wins", 1);
				player.AddInt("score", level);
				daily.QueryData("wins").AddInt(level.ToString(), 1);
			}
			battle.SetInt("result", args.QueryInt("result"));
			battle.SetInt("time", args.QueryInt("time"));
			player.SetData("last", battle);
			player.Remove("battle");
			player.Remove("match");
			return new DData("sid", battle.QueryLong("sid"), "win", win, "score", player.QueryInt("score"), "wins", player.QueryInt("wins"), "battles", player.QueryInt("battles"), "daily", daily);
		});

		/// <summary>
		/// Drops the caller's match and a battle not submitted: {level}. Refused without a match.
		/// </summary>
		public static ETTask<DData> CMD_G2CS_TACTICAL_TRIAL_CANCEL(ZoneThemeComponent self, DData args) => Run(self, args, (handler, nick, player) =>
		{
			if (player.QueryData("match") == null)
			{
				return ResponseUtil.CommonError(Localize.TacticalTrial_State);
			}
			player.Remove("match");
			player.Remove("battle");
			return new DData("level", player.QueryInt("level"));
		});

		/// <summary>
		/// Runs action on the entry of args.nick in the working run (made when new) and saves the
		/// run; Activity_Over when no run works, Data_Error without a nick.
		/// </summary>
		private static async ETTask<DData> Run(ZoneThemeComponent self, DData args, Func<ZTheme_TacticalTrial, string, DData, DData> action)
		{
			ZTheme_TacticalTrial handler = self.Handlers.Values.OfType<ZTheme_TacticalTrial>().FirstOrDefault(h => h.IsWorking);
			if (handler?.Data == null)
			{
				return ResponseUtil.CommonError(ErrType.Activity_Over);
			}
			string nick = args.QueryString("nick");
			if (string.IsNullOrEmpty(nick))
			{
				return ResponseUtil.CommonError(Localize.Data_Error);
			}
			DData player = handler.Data.GetData(nick) ?? new DData("score", 0, "wins", 0, "battles", 0);
			DData reply = action(handler, nick, player);
			handler.Data.SetData(nick, player);
			await handler.Module.SaveAsync();
			return reply;
		}

		private static void SetNip(DData player, DData args)
		{
			if (args.QueryData("nip") is DData nip)
			{
				player.SetData("nip", nip);
			}
		}

		/// <summary>
		/// The players in the pool of level, but nick.
		/// </summary>
		private static IEnumerable<string> Pool(TacticalTrialData data, int level, string nick)
		{
			return data.Export().Where(kv => kv.Key != nick && kv.Value is DData p && p.QueryInt("level") == level).Select(kv => kv.Key);
		}

		/// <summary>
		/// What others see of a player: {nick, nip, level, group, score}.
		/// </summary>
		private static DData Entry(TacticalTrialData data, string nick)
		{
			DData player = data.GetData(nick);
			return new DData("nick", nick, "nip", player.QueryData("nip") ?? new DData(), "level", player.QueryInt("level"), "group", player.QueryInt("group"), "score", player.QueryInt("score"));
		}

		/// <summary>
		/// The player's record of today, started anew on a new game day.
		/// </summary>
		private static DData Daily(DData player)
		{
			long today = DateMgr.Game.GetDayStartTime();
			if (player.QueryLong("day") != today)
			{
				player.SetLong("day", today);
				player.SetData("daily", new DData("battles", 0, "wins", new DData(), "targets", new DData()));
			}
			return player.QueryData("daily");
		}
	}
}
