using ETModel;

namespace ETHotfix
{
	[ObjectSystem]
	public class CupMatchComponentAwakeSystem : AwakeSystem<CupMatchComponent>
	{
		public override void Awake(CupMatchComponent self)
		{
			CupMatchSystem.LoadAsync(self).Coroutine();
		}
	}

	/// <summary>
	/// The game side of the cross-server ladder (跨服天梯) and cup (全服杯赛): the player commands ask
	/// the zone's center server through Api.Zone.SendZone and answer with its reply. The role keeps
	/// its own part in its profile under "zonecup": join (entered the ladder), day (the settlement
	/// whose daily reward was paid), reach (reach rows paid), wday and wnum (worships of that day),
	/// and cup {ver, no, score, wins, votes (rounds whose vote result was paid)}.
	/// </summary>
	public static class CupMatchSystem
	{
		private const string PartKey = "zonecup";
		private const string VersionKey = "cupmatch";

		public static async ETTask LoadAsync(CupMatchComponent self)
		{
			self.Version = await LoadVersion(VersionKey);
		}

		/// <summary>
		/// The cup version this game server last got from the center, kept in hash key by dist.
		/// </summary>
		public static async ETTask<long> LoadVersion(string key)
		{
			return long.TryParse(await Redis.USER.GetHashAsync(key, App.DistId.ToString()), out long version) ? version : 0;
		}

		private static DData Part(Role role, string key = PartKey) => role.Profile.GetData(key) ?? new DData();

		private static void Save(Role role, DData part, string key = PartKey) => role.Profile.SetData(key, part);

		/// <summary>
		/// The part's cup, started again when it is of another cup than the last reset.
		/// </summary>
		private static DData Cup(long version, DData part)
		{
			DData cup = part.QueryData("cup");
			if (cup == null || cup.QueryLong("ver") != version)
			{
				part.SetData("cup", cup = new DData("ver", version));
			}
			return cup;
		}

		/// <summary>
		/// Asks the center about the role: args gain its id and this server's address.
		/// </summary>
		private static ETTask<DData> SendZone(Role role, ushort msgId, DData args)
		{
			args.SetString("id", role.Guid);
			args.SetString("srv", Api.Zone.InnerIPPort);
			return Api.Zone.SendZone(msgId, args);
		}

		/// <summary>
		/// The client's args.team, with the role's power.
		/// </summary>
		private static DData Team(Role role, DData args)
		{
			DData team = args.QueryData("team") ?? new DData();
			team.SetLong("power", role.CultivateData.WorldTreePower);
			return team;
		}

		private static void Pay(Role role, ZoneDanRewardConfig config, string reason) => role.GiveBonus(config.GetBonusInfos(), reason);

		/// <summary>
		/// 8200 报名 (joined false): enters the ladder with the team. The reward commands pass
		/// joined true: the role must have entered, and only its entry is read.
		/// </summary>
		public static async ETTask<DData> CMD_ZONEDAN_JOIN(CupMatchComponent self, Role role, DData args, bool joined)
		{
			if (joined && !Part(role).QueryBoolean("join"))
			{
				return ResponseUtil.CommonError(nameof(Localize.ZoneDan_NotJoin));
			}
			DData reply = await SendZone(role, IMSGID.CMD_G2CS_ZONEDAN_JOIN, joined ? new DData() : new DData("team", Team(role, args)));
			if (!joined && ErrType.IsSuccess(reply))
			{
				DData part = Part(role);
				part.SetBoolean("join", true);
				Save(role, part);
			}
			return reply;
		}

		public static async ETTask<DData> CMD_ZONEDAN_MATE(CupMatchComponent self, Role role)
		{
			if (!Part(role).QueryBoolean("join"))
			{
				return ResponseUtil.CommonError(nameof(Localize.ZoneDan_NotJoin));
			}
			return await SendZone(role, IMSGID.CMD_G2CS_ZONEDAN_MATE, new DData());
		}

		/// <summary>
		/// 助威: paid up to the worship row's Times a day.
		/// </summary>
		public static async ETTask<DData> CMD_ZONEDAN_WORSHIP(CupMatchComponent self, Role role, DData args)
		{
			ZoneDanRewardConfig config = ZoneDanRewardConfigCategory.Instance.GetRows(3).First();
			DData part = Part(role);
			int today = DateMgr.Game.GetDayStartTime();
			int num = part.QueryInt("wday") == today ? part.QueryInt("wnum") : 0;
			if (num >= config.Times)
			{
				return ResponseUtil.CommonError(nameof(Localize.Reward_Claimed));
			}
			part.SetInt("wday", today);
			part.SetInt("wnum", num + 1);
			Save(role, part);
			Pay(role, config, "跨服天梯助威");
			return new DData("num", num + 1);
		}

		/// <summary>
		/// 每日奖励: once a settlement, by the rank it settled.
		/// </summary>
		public static async ETTask<DData> CMD_ZONEDAN_DAILY_REWARD(CupMatchComponent self, Role role, DData args)
		{
			DData entry = await CMD_ZONEDAN_JOIN(self, role, args, true);
			if (!ErrType.IsSuccess(entry))
			{
				return entry;
			}
			int rank = entry.QueryInt("dayRank");
			ZoneDanRewardConfig config = ZoneDanRewardConfigCategory.Instance.GetByRank(1, rank);
			if (rank == 0 || config == null)
			{
				return ResponseUtil.CommonError(nameof(Localize.Data_Error));
			}
			DData part = Part(role);
			if (part.QueryLong("day") == entry.QueryLong("day"))
			{
				return ResponseUtil.CommonError(nameof(Localize.Reward_Claimed));
			}
			part.SetLong("day", entry.QueryLong("day"));
			Save(role, part);
			Pay(role, config, "跨服天梯每日奖励");
			return new DData("rank", rank);
		}

		/// <summary>
		/// 到达奖励: reach row args.id, once, when the best rank is within its Rank.
		/// </summary>
		public static async ETTask<DData> CMD_ZONEDAN_REACH_REWARD(CupMatchComponent self, Role role, DData args)
		{
			ZoneDanRewardConfig config = ZoneDanRewardConfigCategory.Instance.Get(args.QueryInt("id"));
			if (config?.Type != 2)
			{
				return ResponseUtil.CommonError(nameof(Localize.Data_Error));
			}
			DData entry = await CMD_ZONEDAN_JOIN(self, role, args, true);
			if (!ErrType.IsSuccess(entry))
			{
				return entry;
			}
			if (entry.QueryInt("best") > config.Rank)
			{
				return ResponseUtil.CommonError(nameof(Localize.Data_Error));
			}
			DData part = Part(role);
			List<int> paid = part.QueryIntList("reach") ?? new List<int>();
			if (paid.Contains(config.Id))
			{
				return ResponseUtil.CommonError(nameof(Localize.Reward_Claimed));
			}
			paid.Add(config.Id);
			part.Set("reach", paid);
			Save(role, part);
			Pay(role, config, "跨服天梯到达奖励");
			return ResponseUtil.Success;
		}

		/// <summary>
		/// 投票: args.num of the vote item on side args.target, paid when the center takes it.
		/// </summary>
		public static async ETTask<DData> CMD_ZONECUP_VOTE(CupMatchComponent self, Role role, DData args)
		{
			int num = args.QueryInt("num");
			if (role.GetItemNum(CommonConfig.ZoneCupVoteItem) < num)
			{
				return ResponseUtil.CommonError(nameof(Localize.NotEnough_Item));
			}
			DData reply = await SendZone(role, IMSGID.CMD_G2CS_ZONECUP_VOTE, new DData("target", args.QueryInt("target"), "num", num));
			if (ErrType.IsSuccess(reply))
			{
				role.CostItem(CommonConfig.ZoneCupVoteItem, num, "跨服投票", false);
			}
			return reply;
		}

		public static ETTask<DData> CMD_ZONECUP_VOTE_LIST(CupMatchComponent self, Role role, DData args) => SendZone(role, IMSGID.CMD_G2CS_ZONECUP_VOTE_LIST, args);

		public static ETTask<DData> CMD_ZONECUP_VOTE_MATCH(CupMatchComponent self, Role role, DData args) => SendZone(role, IMSGID.CMD_G2CS_ZONECUP_VOTE_MATCH, args);

		public static ETTask<DData> CMD_ZONECUP_LOAD_GROUPS(CupMatchComponent self, Role role, DData args) => SendZone(role, IMSGID.CMD_G2CS_ZONECUP_LOAD_GROUPS, args);

		public static ETTask<DData> CMD_ZONECUP_LOAD_MATCH(CupMatchComponent self, Role role, DData args) => SendZone(role, IMSGID.CMD_G2CS_ZONECUP_LOAD_MATCH, args);

		public static ETTask<DData> CMD_ZONECUP_MY_MATCH(CupMatchComponent self, Role role, DData args) => SendZone(role, IMSGID.CMD_G2CS_ZONECUP_MY_MATCH, args);

		public static ETTask<DData> CMD_ZONECUP_UPDATE_TEAM(CupMatchComponent self, Role role, DData args) => SendZone(role, IMSGID.CMD_G2CS_ZONECUP_UPDATE_TEAM, new DData("team", Team(role, args)));

		public static ETTask<DData> CMD_ZONECUP_DAN_RANK(CupMatchComponent self, Role role, DData args) => SendZone(role, IMSGID.CMD_G2CS_ZONECUP_DAN_RANK, args);

		/// <summary>
		/// 9212: the center's standing of a member after a round, kept in the role's cup.
		/// </summary>
		public static ETTask MSG_CS2G_ZONECUP_SYNC_REMOTE(CupMatchComponent self, DData args) => SyncRemote(PartKey, self.Version, args);

		/// <summary>
		/// Keeps the standing in the cup of the role's part key.
		/// </summary>
		public static async ETTask SyncRemote(string key, long version, DData args)
		{
			Player player = await PlayerComponent.Instance.GetOrLoad(RadixHelper.UID(args.QueryString("roleid")));
			if (player == null)
			{
				return;
			}
			DData part = Part(player.Role, key);
			DData cup = Cup(version, part);
			cup.SetInt("no", args.QueryInt("no"));
			cup.SetInt("score", args.QueryInt("score"));
			cup.SetInt("wins", args.QueryInt("wins"));
			Save(player.Role, part, key);
			await player.Role.SaveAsync();
		}

		/// <summary>
		/// 9216 投票结果: pays args.move of the vote item for round args.ssid once a cup.
		/// </summary>
		public static ETTask<DData> CMD_CS2G_ZONECUP_VOTE(CupMatchComponent self, Role role, string me, DData args) => VoteResult(PartKey, self.Version, role, args);

		/// <summary>
		/// Pays a vote result of the cup of the role's part key.
		/// </summary>
		public static async ETTask<DData> VoteResult(string key, long version, Role role, DData args)
		{
			DData part = Part(role, key);
			DData cup = Cup(version, part);
			List<int> votes = cup.QueryIntList("votes") ?? new List<int>();
			int move = args.QueryInt("move");
			if (votes.Contains(args.QueryInt("ssid")))
			{
				return new DData("paid", 0);
			}
			votes.Add(args.QueryInt("ssid"));
			cup.Set("votes", votes);
			Save(role, part, key);
			if (move > 0)
			{
				role.GiveBonus(CommonConfig.ZoneCupVoteItem, move, "跨服投票结果");
			}
			return new DData("paid", move);
		}

		/// <summary>
		/// 9221: a new cup; the roles' parts of the old one are stale from now on.
		/// </summary>
		public static async ETTask MSG_CS2G_ZONECUP_RESET(CupMatchComponent self, DData args)
		{
			self.Version = await SaveVersion(VersionKey, args);
		}

		public static async ETTask<long> SaveVersion(string key, DData args)
		{
			long version = args.QueryLong("ver");
			await Redis.USER.SafeSetHashAsync(key, App.DistId.ToString(), version.ToString());
			return version;
		}
	}
}
