/*
 * Runs 众神之域 on the center server. The handler classes bind IMSGIDs to ZoneGodRegionComponentSystem
 * and pass it the single ZoneGodRegionComponent. Regions and their seats live in the saved ZoneGod
 * Data and are created per partid, from GodRegionConfig, on first request. Battles and BusyList
 * live on the component and are cleared by battle over, remove, or the scanner once a battle's
 * ExpiredTime passes. A battle goes check, then over or remove; a won battle rewrites the seats,
 * and taking rank 1 resets the host's state. Host commands (guards, grey-robes, requests, blessing
 * claims) find their region through GetHosted and save after each change.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Each handler below forwards its args to the static method named in it and returns that
    /// method's reply.
    /// </summary>
    public class CMD_G2CS_GODREGION_GET_TOP3 : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_GODREGION_GET_TOP3;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_GET_TOP3(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_GODREGION_GET_ALL : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_GODREGION_GET_ALL;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_GET_ALL(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }

    public class CMD_G2CS_GODREGION_CHECK_BATTLE : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_GODREGION_CHECK_BATTLE;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_CHECK_BATTLE(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }

    public class MSG_G2CS_GODREGION_REMOVE_BATTLE : AInnerMessage
    {
        public override ushort MsgID => IMSGID.MSG_G2CS_GODREGION_REMOVE_BATTLE;

        protected override ETTask Process(DData args)
        {
            return ZoneGodRegionComponentSystem.MSG_G2CS_GODREGION_REMOVE_BATTLE(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_GODREGION_BATTLE_OVER: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_GODREGION_BATTLE_OVER;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_BATTLE_OVER(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }

    public class CMD_CS2G_GODREGION_COURT_DATA: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_GODREGION_HOST_DATA;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_HOST_DATA(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
    
    public class CMD_CS2G_GODREGION_COURT_ME: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_GODREGION_HOST_ALL_DATA;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_HOST_ALL_DATA(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
    
    public class CMD_CS2G_GODREGION_TO_GUARD: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_GODREGION_TO_GUARD;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_TO_GUARD(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
 
    public class CMD_G2CS_GODREGION_REQUEST_GRAYER: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_GODREGION_REQUEST_GRAYER;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_REQUEST_GRAYER(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_GODREGION_HOST_REQUEST: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_GODREGION_HOST_REQUEST;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_HOST_REQUEST(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_GODREGION_HOST_REQUEST_SETING: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_GODREGION_HOST_REQUEST_SETING;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_HOST_REQUEST_SETING(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }


    public class CMD_G2CS_GODREGION_REQUEST_GRAYER_ARGEE: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_GODREGION_REQUEST_GRAYER_ARGEE;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_REQUEST_GRAYER_ARGEE(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_GODREGION_REQUEST_GRAYER_REFUES: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_GODREGION_REQUEST_GRAYER_REFUES;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_REQUEST_GRAYER_REFUES(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_GODREGION_REQUEST_GRAYER_ARGEE_REFUES_ALL: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_GODREGION_REQUEST_GRAYER_ARGEE_REFUES_ALL;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_REQUEST_GRAYER_ARGEE_REFUES_ALL(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
    /// <summary>
    /// Awake and Load both rerun LoadAsync without awaiting it; until it returns, Data keeps its
    /// previous value.
    /// </summary>
    [ObjectSystem]
    public class ZoneGodRegionComponentAwakeSystem : AwakeSystem<ZoneGodRegionComponent>
    {
        public override void Awake(ZoneGodRegionComponent self)
        {
            ZoneGodRegionComponentSystem.LoadAsync(self).Coroutine();
        }
    }

    [ObjectSystem]
    public class ZoneGodRegionComponentLoadSystem : LoadSystem<ZoneGodRegionComponent>
    {
        public override void Load(ZoneGodRegionComponent self)
        {
            ZoneGodRegionComponentSystem.LoadAsync(self).Coroutine();
        }
    }

    /// <summary>
    /// 众神之域 on the center server. Each region (partid, a GodRegionConfig row) has ranked seats,
    /// first held by robots. A player (nick, its role guid) challenges a random free seat above its
    /// own (any seat when it holds none); a win takes the seat and the loser gets the winner's old
    /// one (none: it leaves). Rank 1 is the host (神域主): blessed every day, it names guards and
    /// answers guard and grey-robe requests. Host replies are {partid, host, name, since, defends,
    /// blesses, guards, grayers, requests}.
    /// </summary>
    public static class ZoneGodRegionComponentSystem
    {
        /// <summary>
        /// Loads this zone's (App.AppId) regions and starts the daily blessing and the scan that
        /// drops expired battles and runs a due blessing.
        /// </summary>
        public static async ETTask LoadAsync(ZoneGodRegionComponent self)
        {
            // Both are disposed first, so a reload leaves a single daily timer and a single
            // scanner.
            self.Timer?.Dispose();
            self.Scanner?.Dispose();
            self.Data = await GameplayDomain.Create<ZoneGod>(App.AppId);
            // The daily node does not bless by itself: it only stores the time in BlessTimerId and
            // a callback in BlessTimer for ScanBless to use.
            self.Timer = ZoneDanComponentSystem.DailyTimer(nameof(ZoneGodRegionComponent), CommonConfig.GodRegionBlessTime, () =>
            {
                self.BlessTimerId = DateMgr.Game.Now;
                self.BlessTimer = () => Bless(self).Coroutine();
                return ETTask.CompletedTask;
            });
            // The scanner both drops expired battles and calls ScanBless, so a pending blessing
            // waits for the next scan.
            self.Scanner = Scanner.Start(1, () => Scan(self), nameof(ZoneGodRegionComponent));
        }

        /// <summary>
        /// 战神降福: the host of each region gains a blessing to claim (9245).
        /// </summary>
        public static async ETTask Bless(ZoneGodRegionComponent self)
        {
            // Cleared first, so the stored callback is used once.
            self.BlessTimer = null;
            // Only hosted regions gain. Blessings add up until the host claims them, and a new
            // host starts from 0.
            foreach (ZoneGodRegion region in self.Data.Regions.Regions.Where(r => r.Host != null))
            {
                region.Blesses++;
            }
            await self.Data.SaveAsync();
        }

        private static void Scan(ZoneGodRegionComponent self)
        {
            // Collected with ToList first, because RemoveBattle changes Battles while the loop
            // runs.
            foreach (ZoneGodRegionBattle battle in self.Battles.Values.Where(b => b.ExpiredTime <= DateMgr.Game.Now).ToList())
            {
                RemoveBattle(self, battle);
            }
            self.ScanBless();
        }

        private static DData Error(string key) => ResponseUtil.CommonError(key);

        /// <summary>
        /// The region args.partid, seated with robots on first use; null without its config row.
        /// </summary>
        private static ZoneGodRegion Region(ZoneGodRegionComponent self, DData args)
        {
            int partid = args.QueryInt("partid");
            // Regions are keyed by partid as a string; the cast gives null when none is stored.
            var region = self.Data.Regions.Query(partid.ToString()) as ZoneGodRegion;
            GodRegionConfig config = GodRegionConfigCategory.Instance.Get(partid);
            // A stored region is returned even without a config row; a new one is made only when
            // the row exists.
            if (region == null && config != null)
            {
                var seats = new DData();
                for (int rank = 1; rank <= config.Seats; rank++)
                {
                    // Robot power falls with rank: RobotPower × (Seats + 1 − rank). Example: with
                    // 3 seats and RobotPower 100, rank 1 has 300, rank 2 has 200 and rank 3 has
                    // 100.
                    seats.SetData(rank.ToString(), new DData("robot", true, "name", $"robot{rank}", "power", config.RobotPower * (config.Seats + 1 - rank)));
                }
                region = (ZoneGodRegion)self.Data.Regions.New(partid.ToString(), new DData("p1", seats));
            }
            return region;
        }

        /// <summary>
        /// Robot seats have no nick, so they are never busy; a player's nick is turned into the
        /// same uid that battles store.
        /// </summary>
        private static bool IsBusy(ZoneGodRegionComponent self, DData seat) => seat.QueryString("nick") is string nick && self.BusyList.Contains(RadixHelper.UID(nick));

        /// <summary>
        /// A copy of the seat with its rank and whether it is in a battle.
        /// </summary>
        private static object View(ZoneGodRegionComponent self, ZoneGodRegion region, int rank)
        {
            // Rank and busy are set on the new DData built from the seat, for the reply.
            var seat = new DData(region.Seat(rank));
            seat.SetInt("rank", rank);
            seat.SetBoolean("busy", IsBusy(self, seat));
            return seat;
        }

        private static List<object> Views(ZoneGodRegionComponent self, ZoneGodRegion region, int count)
        {
            // Ranks start at 1, and count is capped by the seat count. GET_ALL passes int.MaxValue
            // to list every seat, and TOP3 returns fewer rows when a region has fewer than 3
            // seats.
            return Enumerable.Range(1, Math.Min(count, region.Seats.Count)).Select(rank => View(self, region, rank)).ToList();
        }

        public static async ETTask<DData> CMD_G2CS_GODREGION_GET_TOP3(ZoneGodRegionComponent self, DData args)
        {
            ZoneGodRegion region = Region(self, args);
            return region == null ? Error(Localize.Data_Error) : new DData("partid", region.PartId, "list", Views(self, region, 3));
        }

        public static async ETTask<DData> CMD_G2CS_GODREGION_GET_ALL(ZoneGodRegionComponent self, DData args)
        {
            ZoneGodRegion region = Region(self, args);
            // rank is args.nick's seat in this region, or 0 when it holds none.
            return region == null ? Error(Localize.Data_Error)
                : new DData("partid", region.PartId, "rank", region.RankOf(args.QueryString("nick")), "list", Views(self, region, int.MaxValue));
        }

        /// <summary>
        /// Starts args.nick's battle on a random free seat above its own: {res, battleno, partid,
        /// rank, enemy}; both stay busy until it is over, removed or GodRegionBattleTime old.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_GODREGION_CHECK_BATTLE(ZoneGodRegionComponent self, DData args)
        {
            ZoneGodRegion region = Region(self, args);
            if (region == null)
            {
                return Error(Localize.Data_Error);
            }
            // Battles and BusyList key players by this uid, derived from the nick.
            long uid = RadixHelper.UID(args.QueryString("nick"));
            int rank = region.RankOf(args.QueryString("nick"));
            // Seats 1 to rank − 1 are above the player; with no seat (rank 0) the range is every
            // seat, 1 to Seats. Example: rank 4 gives seats 1, 2, 3 minus the busy ones; rank 0
            // with 5 seats gives 1 to 5.
            List<int> free = Enumerable.Range(1, (rank == 0 ? region.Seats.Count + 1 : rank) - 1).Where(r => !IsBusy(self, region.Seat(r))).ToList();
            // Rank 1 has nothing above it, so the host gets GodRegion_Busy, as does a player who
            // is already in a battle.
            if (self.BusyList.Contains(uid) || free.Count == 0)
            {
                return Error(Localize.GodRegion_Busy);
            }
            // Random.Shared picks evenly among the free seats.
            int defRank = free[Random.Shared.Next(free.Count)];
            DData def = region.Seat(defRank);
            // Records both sides as they are at the start; BATTLE_OVER compares the seats at that
            // later time against AtkRank, DefRank and Defender.
            var battle = new ZoneGodRegionBattle
            {
                Id = IdGenerater.GenerateId(),
                Attacker = uid,
                AtkRank = rank,
                AtkPower = args.QueryLong("power"),
                AtkName = args.QueryString("name"),
                IsRobot = def.QueryBoolean("robot"),
                Defender = def.QueryBoolean("robot") ? 0 : RadixHelper.UID(def.QueryString("nick")),
                DefRank = defRank,
                DefPower = def.QueryLong("power"),
                DefName = def.QueryString("name"),
                ExpiredTime = DateMgr.Game.Now + CommonConfig.GodRegionBattleTime,
            };
            // Keyed by the attacker's uid, which is how both remove and over find the battle.
            self.Battles[uid] = battle;
            self.BusyList.Add(uid);
            // A robot defender has Defender 0 and is never put on BusyList, so several players may
            // attack the same robot seat at once.
            if (!battle.IsRobot)
            {
                self.BusyList.Add(battle.Defender);
            }
            return new DData("res", true, "battleno", battle.Id, "partid", region.PartId, "rank", rank, "enemy", View(self, region, defRank));
        }

        public static async ETTask MSG_G2CS_GODREGION_REMOVE_BATTLE(ZoneGodRegionComponent self, DData args)
        {
            // Only the attacker's nick finds a battle; removing it changes no seat.
            if (self.Battles.TryGetValue(RadixHelper.UID(args.QueryString("nick")), out ZoneGodRegionBattle battle))
            {
                RemoveBattle(self, battle);
            }
        }

        private static void RemoveBattle(ZoneGodRegionComponent self, ZoneGodRegionBattle battle)
        {
            self.Battles.Remove(battle.Attacker);
            self.BusyList.Remove(battle.Attacker);
            self.BusyList.Remove(battle.Defender);
        }

        /// <summary>
        /// Ends args.nick's battle; group 1 is the attacker's win. A seat that changed hands since
        /// the battle began moves nobody. A new host starts with no guards, grey-robes or requests.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_GODREGION_BATTLE_OVER(ZoneGodRegionComponent self, DData args)
        {
            string nick = args.QueryString("nick");
            ZoneGodRegion region = Region(self, args);
            if (region == null || !self.Battles.TryGetValue(RadixHelper.UID(nick), out ZoneGodRegionBattle battle))
            {
                return Error(Localize.GodRegion_State);
            }
            // Freed before the result is checked, so both sides are free whatever the outcome.
            RemoveBattle(self, battle);
            DData def = region.Seat(battle.DefRank);
            int rank = region.RankOf(nick);
            // held means the attacker still sits at AtkRank and the defended seat still holds the
            // same robot or the same player. Example: if a third player took the defended seat in
            // the meantime, held is false and nobody moves.
            bool held = rank == battle.AtkRank && (battle.IsRobot ? def.QueryBoolean("robot") : def.QueryString("nick") is string d && RadixHelper.UID(d) == battle.Defender);
            // A win reported by the game server changes nothing unless held is true.
            battle.IsWin = held && args.QueryInt("group") == 1;
            if (battle.IsWin)
            {
                DData seats = region.Seats;
                // def still holds the loser's seat data, so writing it at the attacker's old rank
                // swaps the two. When rank is 0 nothing is written there, and the loser loses its
                // seat.
                seats.Remove(battle.DefRank.ToString());
                if (rank > 0)
                {
                    seats.SetData(rank.ToString(), def);
                }
                seats.SetData(battle.DefRank.ToString(), new DData("nick", nick, "name", args.QueryString("name"), "power", args.QueryLong("power"),
                    "zone", args.QueryInt("zone"), "team", args.QueryData("team") ?? new DData()));
                region.Seats = seats;
                // Taking rank 1 makes the winner host: Since restarts, and the old host's defends
                // and unclaimed blessings are dropped as well.
                if (battle.DefRank == 1)
                {
                    region.Since = DateMgr.Game.Now;
                    region.Defends = 0;
                    region.Blesses = 0;
                    region.Guards = new List<string>();
                    region.Grayers = new List<string>();
                    region.Requests = new DData();
                }
            }
            else if (held && battle.DefRank == 1 && !battle.IsRobot)
            {
                // Only a player host that beats back an attacker counts a defence; a robot at rank
                // 1 gets none.
                region.Defends++;
            }
            await self.Data.SaveAsync();
            // In the reply, rank is the seat after the result and oldRank the seat before it.
            return new DData("battleno", battle.Id, "partid", region.PartId, "win", battle.IsWin, "rank", region.RankOf(nick), "oldRank", rank);
        }

        private static DData HostData(ZoneGodRegion region)
        {
            // The host's name comes from seat 1, while host comes from region.Host.
            return new DData("partid", region.PartId, "host", region.Host, "name", region.Seat(1).QueryString("name"), "since", region.Since,
                "defends", region.Defends, "blesses", region.Blesses, "guards", region.Guards, "grayers", region.Grayers, "requests", region.Requests);
        }

        /// <summary>
        /// 治内统计 of the region args.nick hosts.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_GODREGION_HOST_DATA(ZoneGodRegionComponent self, DData args)
        {
            ZoneGodRegion region = self.Data.Regions.GetHosted(args.QueryString("nick"));
            return region == null ? Error(Localize.GodRegion_NotHost) : HostData(region);
        }

        /// <summary>
        /// {list} of the regions whose host is of args.zone (every hosted region when 0).
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_GODREGION_HOST_ALL_DATA(ZoneGodRegionComponent self, DData args)
        {
            int zone = args.QueryInt("zone");
            // The zone is read from the host's seat, which stores the args.zone sent with the
            // battle it won.
            return new DData("list", self.Data.Regions.Regions.Where(r => r.Host != null && (zone == 0 || r.Seat(1).QueryInt("zone") == zone))
                .Select(r => (object)HostData(r)).ToList());
        }

        /// <summary>
        /// The host args.nick names args.playerId, a seat holder or grey-robe of its region, a guard.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_GODREGION_TO_GUARD(ZoneGodRegionComponent self, DData args)
        {
            ZoneGodRegion region = self.Data.Regions.GetHosted(args.QueryString("nick"));
            string player = args.QueryString("playerId");
            if (region == null)
            {
                return Error(Localize.GodRegion_NotHost);
            }
            // Only a seat holder or a grey-robe of this region can be named; Grant also drops any
            // pending request of theirs.
            if (region.RankOf(player) == 0 && !region.Grayers.Contains(player))
            {
                return Error(Localize.GodRegion_NotIn);
            }
            Grant(region, player, 1);
            await self.Data.SaveAsync();
            return HostData(region);
        }

        /// <summary>
        /// args.nick, a seat holder of the region, asks its host args.playerId for a guard place.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_GODREGION_HOST_REQUEST(ZoneGodRegionComponent self, DData args)
        {
            ZoneGodRegion region = self.Data.Regions.GetHosted(args.QueryString("playerId"));
            if (region == null)
            {
                return Error(Localize.GodRegion_NotHost);
            }
            // The asker needs a seat in the region it asks; a grey-robe request below has no such
            // check.
            return region.RankOf(args.QueryString("nick")) == 0 ? Error(Localize.GodRegion_NotIn) : await Request(self, region, args.QueryString("nick"), 1);
        }

        /// <summary>
        /// args.nick asks the host args.tarid for a grey-robe place.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_GODREGION_REQUEST_GRAYER(ZoneGodRegionComponent self, DData args)
        {
            ZoneGodRegion region = self.Data.Regions.GetHosted(args.QueryString("tarid"));
            return region == null ? Error(Localize.GodRegion_NotHost) : await Request(self, region, args.QueryString("nick"), 2);
        }

        private static async ETTask<DData> Request(ZoneGodRegionComponent self, ZoneGodRegion region, string nick, int kind)
        {
            // Refused for the host itself, for a second pending request of either kind, and for
            // someone who already holds the place asked for.
            if (nick == region.Host || region.Requests.ContainsKey(nick) || (kind == 1 ? region.Guards : region.Grayers).Contains(nick))
            {
                return Error(Localize.GodRegion_State);
            }
            DData requests = region.Requests;
            // Requests map nick to kind (1 for guard, 2 for grey-robe); Answer reads the kind back
            // when granting.
            requests.SetInt(nick, kind);
            region.Requests = requests;
            await self.Data.SaveAsync();
            return new DData("partid", region.PartId, "kind", kind);
        }

        /// <summary>
        /// Makes nick a guard (kind 1) or grey-robe (kind 2) and drops its request.
        /// </summary>
        private static void Grant(ZoneGodRegion region, string nick, int kind)
        {
            // The list is written back through the property after the add; a repeated grant adds
            // no duplicate.
            List<string> list = kind == 1 ? region.Guards : region.Grayers;
            if (!list.Contains(nick))
            {
                list.Add(nick);
            }
            if (kind == 1)
            {
                region.Guards = list;
            }
            else
            {
                region.Grayers = list;
            }
            // The request is dropped whether or not one existed.
            Refuse(region, nick);
        }

        private static void Refuse(ZoneGodRegion region, string nick)
        {
            DData requests = region.Requests;
            requests.Remove(nick);
            region.Requests = requests;
        }

        /// <summary>
        /// The host args.nick answers args.playerId's request (agree), or every request (all, by
        /// args.state 1 agree, else refuse).
        /// </summary>
        private static async ETTask<DData> Answer(ZoneGodRegionComponent self, DData args, bool agree, bool all)
        {
            ZoneGodRegion region = self.Data.Regions.GetHosted(args.QueryString("nick"));
            string player = args.QueryString("playerId");
            if (region == null)
            {
                return Error(Localize.GodRegion_NotHost);
            }
            // A single answer needs a pending request from playerId; an answer to all works even
            // when none is pending, and only saves.
            if (!all && !region.Requests.ContainsKey(player ?? ""))
            {
                return Error(Localize.GodRegion_State);
            }
            // The keys are listed first, because Grant and Refuse remove entries while the loop
            // runs.
            foreach (string nick in all ? region.Requests.Keys.ToList() : new List<string> { player })
            {
                if (agree)
                {
                    // The kind stored with the request decides between guard and grey-robe.
                    Grant(region, nick, region.Requests.QueryInt(nick));
                }
                else
                {
                    Refuse(region, nick);
                }
            }
            await self.Data.SaveAsync();
            return HostData(region);
        }

        public static ETTask<DData> CMD_G2CS_GODREGION_REQUEST_GRAYER_ARGEE(ZoneGodRegionComponent self, DData args) => Answer(self, args, true, false);

        public static ETTask<DData> CMD_G2CS_GODREGION_REQUEST_GRAYER_REFUES(ZoneGodRegionComponent self, DData args) => Answer(self, args, false, false);

        /// <summary>
        /// A state of 1 agrees to every request; any other value refuses them all.
        /// </summary>
        public static ETTask<DData> CMD_G2CS_GODREGION_REQUEST_GRAYER_ARGEE_REFUES_ALL(ZoneGodRegionComponent self, DData args) =>
            Answer(self, args, args.QueryInt("state") == 1, true);

        /// <summary>
        /// The host args.nick claims its blessings: the region's bonus once for each, by mail.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_GODREGION_HOST_REQUEST_SETING(ZoneGodRegionComponent self, DData args)
        {
            ZoneGodRegion region = self.Data.Regions.GetHosted(args.QueryString("nick"));
            if (region == null)
            {
                return Error(Localize.GodRegion_NotHost);
            }
            // Every pending blessing is claimed at once.
            int num = region.Blesses;
            if (num == 0)
            {
                return Error(Localize.Reward_Claimed);
            }
            // Reset to 0 and saved before the mail is posted, so a second claim finds 0 and gets
            // Reward_Claimed.
            region.Blesses = 0;
            await self.Data.SaveAsync();
            // Each bonus amount is multiplied by the number of blessings claimed. Example: a row
            // of 50 with 3 blessings mails 150.
            List<BonusInfo> bonus = GodRegionConfigCategory.Instance.Get(region.PartId).GetBonusInfos()
                .Select(b => new BonusInfo { ClassId = b.ClassId, Amount = b.Amount * num }).ToList();
            MailComponentSystem.Post(Mail.Personal.Create(Mail.Localize("Mail_GodRegionHostTitle"), Mail.Localize("Mail_GodRegionHostContent", region.PartId, num))
                .SetAttach(bonus, "众神之域统治奖励"), region.Host);
            return new DData("partid", region.PartId, "num", num);
        }
    }
}
