using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Join, mate and battle-over are commands and reply to the caller. Removing a battle is a
    /// message and does not.
    /// </summary>
    public class CMD_G2CS_ZONEDAN_JOIN: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONEDAN_JOIN;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDanComponentSystem.CMD_G2CS_ZONEDAN_JOIN(SingleComponent<ZoneDanComponent>.Instance, args);
        }
    }
    public class CMD_G2CS_ZONEDAN_MATE: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONEDAN_MATE;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDanComponentSystem.CMD_G2CS_ZONEDAN_MATE(SingleComponent<ZoneDanComponent>.Instance, args);
        }
    }
    

    /// <summary>
    /// The sender cannot learn from this call whether a battle was actually removed, because a
    /// message carries no reply.
    /// </summary>
    public class MSG_G2CS_ZONEDAN_REMOVE_BATTLE : AInnerMessage
    {
        public override ushort MsgID => IMSGID.MSG_G2CS_ZONEDAN_REMOVE_BATTLE;

        protected override ETTask Process(DData args)
        {
            return ZoneDanComponentSystem.MSG_G2CS_ZONEDAN_REMOVE_BATTLE(SingleComponent<ZoneDanComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONEDAN_BATTLE_OVER: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONEDAN_BATTLE_OVER;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDanComponentSystem.CMD_G2CS_ZONEDAN_BATTLE_OVER(SingleComponent<ZoneDanComponent>.Instance, args);
        }
    }

    [ObjectSystem]
    public class ZoneDanComponentAwakeSystem : AwakeSystem<ZoneDanComponent>
    {
        public override void Awake(ZoneDanComponent self)
        {
            ZoneDanComponentSystem.LoadAsync(self).Coroutine();
        }
    }

    [ObjectSystem]
    public class ZoneDanComponentLoadSystem : LoadSystem<ZoneDanComponent>
    {
        public override void Load(ZoneDanComponent self)
        {
            ZoneDanComponentSystem.LoadAsync(self).Coroutine();
        }
    }

    /// <summary>
    /// 跨服天梯 on the center server: members ranked from 1 (a newcomer below the last), a
    /// challenge on the nearest free member above that swaps the two ranks on a win, and a daily
    /// settlement whose ranks the daily reward pays. Replies about a member are ResponseUtil
    /// errors or {id, rank, best, dayRank, day}.
    /// </summary>
    public static class ZoneDanComponentSystem
    {
        /// <summary>
        /// Loads this zone's (App.AppId) ladder and starts the daily settlement and the scan that
        /// drops expired battles.
        /// </summary>
        public static async ETTask LoadAsync(ZoneDanComponent self)
        {
            self.Timer?.Dispose();
            self.Scanner?.Dispose();
            self.Data = await GameplayDomain.Create<ZoneDan>(App.AppId);
            self.Timer = DailyTimer(nameof(ZoneDanComponent), CommonConfig.ZoneDanSettleTime, () => Settle(self));
            self.Scanner = Scanner.Start(1, () => ScanBattles(self), nameof(ZoneDanComponent));
        }

        /// <summary>
        /// A timer that runs handler every day at time seconds from the day's start.
        /// </summary>
        public static ChainTimer DailyTimer(string name, int time, Func<ETTask> handler)
        {
            ChainTimer timer = ChainTimer.Create(name)
                .SetTime(DateMgr.Game.GetDayStartTime()).SetInterval(1, TimeUnitType.Day)
                .ConfigSkipNode(true).AddNode(time, 0)
                .SetHandler(_ => handler().Coroutine());
            timer.Start();
            return timer;
        }

        public static ETTask Settle(ZoneDanComponent self) => Settle(self.Data);

        /// <summary>
        /// 每日结算: each member's rank now is the one its daily reward pays until the next.
        /// </summary>
        public static async ETTask Settle(ZoneDan ladder)
        {
            ladder.Profile.Version = DateMgr.Game.Now;
            foreach (ZoneDanMember member in ladder.Members.Members)
            {
                member.DayRank = member.Rank;
            }
            await ladder.SaveAsync();
        }

        /// <summary>
        /// Enters args.id (once) and updates its args.team and args.srv when given.
        /// </summary>
        public static ZoneDanMember Join(ZoneDan ladder, DData args)
        {
            string id = args.QueryString("id");
            ZoneDanMember member = ladder.Members.GetMember(id) ?? ladder.Members.AddMember(id);
            if (args.QueryData("team") is DData team)
            {
                member.Team = team;
            }
            if (args.QueryString("srv") is string srv)
            {
                member.Server = srv;
            }
            return member;
        }

        /// <summary>
        /// The members member may challenge, nearest first: those above who are not busy (the
        /// first, rank 1: those below).
        /// </summary>
        public static IEnumerable<ZoneDanMember> Opponents(ZoneDan ladder, ZoneDanMember member, Func<string, bool> busy)
        {
            List<ZoneDanMember> free = ladder.Members.Members.Where(m => m != member && !busy(m.Guid)).ToList();
            List<ZoneDanMember> above = free.Where(m => m.Rank < member.Rank).OrderByDescending(m => m.Rank).ToList();
            return member.Rank > 1 ? above : free.Where(m => m.Rank > member.Rank).OrderBy(m => m.Rank);
        }

        /// <summary>
        /// A win over a defender still above swaps the two ranks; true when they were swapped.
        /// </summary>
        public static bool Win(ZoneDanMember attacker, ZoneDanMember defender)
        {
            int rank = attacker.Rank;
            if (defender.Rank >= rank)
            {
                return false;
            }
            attacker.Rank = defender.Rank;
            attacker.Best = Math.Min(attacker.Best, attacker.Rank);
            defender.Rank = rank;
            return true;
        }

        public static async ETTask<DData> CMD_G2CS_ZONEDAN_JOIN(ZoneDanComponent self, DData args)
        {
            ZoneDanMember member = Join(self.Data, args);
            await self.Data.SaveAsync();
            return new DData("id", member.Guid, "rank", member.Rank, "best", member.Best, "dayRank", member.DayRank, "day", self.Data.Profile.Version);
        }

        /// <summary>
        /// Matches args.id with the nearest member above who is not in a battle (the first with
        /// the nearest below): both are busy until the battle is over, removed or expired.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONEDAN_MATE(ZoneDanComponent self, DData args)
        {
            ZoneDanMember member = self.Data.Members.GetMember(args.QueryString("id"));
            if (member == null)
            {
                return ResponseUtil.CommonError(nameof(Localize.ZoneDan_NotJoin));
            }
            ZoneDanMember target = Opponents(self.Data, member, self.BusyList.Contains).FirstOrDefault();
            if (self.BusyList.Contains(member.Guid) || target == null)
            {
                return ResponseUtil.CommonError(nameof(Localize.ZoneDan_Busy));
            }
            ZoneDanBattle battle = ZoneDanBattle.Create(member.Guid, member.Name, member.Rank, target.Guid, target.Name, target.Rank);
            self.Battles.Add(battle.ID, battle);
            self.BusyList.Add(member.Guid);
            self.BusyList.Add(target.Guid);
            return new DData("battleno", battle.ID, "rank", member.Rank, "def", target.Guid, "defRank", target.Rank, "team", target.Team ?? new DData());
        }

        public static async ETTask MSG_G2CS_ZONEDAN_REMOVE_BATTLE(ZoneDanComponent self, DData args)
        {
            if (self.Battles.TryGetValue(args.QueryLong("battleno"), out ZoneDanBattle battle) && battle.Attacker == args.QueryString("id"))
            {
                RemoveBattle(self, battle);
            }
        }

        /// <summary>
        /// Ends args.id's battle args.battleno; a win (res 1) over a defender still above swaps
        /// their ranks. The reply has the attacker's rank and oldRank.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONEDAN_BATTLE_OVER(ZoneDanComponent self, DData args)
        {
            if (!self.Battles.TryGetValue(args.QueryLong("battleno"), out ZoneDanBattle battle) || battle.Attacker != args.QueryString("id"))
            {
                return ResponseUtil.CommonError(nameof(Localize.Data_Error));
            }
            RemoveBattle(self, battle);
            ZoneDanMember attacker = self.Data.Members.GetMember(battle.Attacker);
            ZoneDanMember defender = self.Data.Members.GetMember(battle.Defender);
            int rank = attacker.Rank;
            if (args.QueryInt("res") == 1 && Win(attacker, defender))
            {
                await self.Data.SaveAsync();
            }
            return new DData("battleno", battle.ID, "rank", attacker.Rank, "oldRank", rank);
        }

        private static void RemoveBattle(ZoneDanComponent self, ZoneDanBattle battle)
        {
            self.Battles.Remove(battle.ID);
            self.BusyList.Remove(battle.Attacker);
            self.BusyList.Remove(battle.Defender);
        }

        private static void ScanBattles(ZoneDanComponent self)
        {
            foreach (ZoneDanBattle battle in self.Battles.Values.Where(b => b.ExpiredTime <= DateMgr.Game.Now).ToList())
            {
                RemoveBattle(self, battle);
            }
        }
    }
}
