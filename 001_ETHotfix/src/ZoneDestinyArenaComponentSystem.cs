/*
 * Serves the 一骑当先 requests that game servers send to the center server. Each handler class binds
 * one IMSGID to a static method of ZoneDestinyArenaComponentSystem and passes it the single
 * ZoneDestinyArenaComponent. Ranks, best, DayRank, joining and the daily settlement all come from
 * ZoneDanComponentSystem. This file adds the duel state kept on the component rather than in Data
 * (InBattleDict and DuelDict) and two per-member keys: "r" holds battle reports and "s" holds the
 * settlement last swept. A duel has to pass BATTLE_CHECK before BATTLE_BALANCE accepts it.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Each handler class below only forwards its args to the matching static method and returns
    /// that method's reply.
    /// </summary>
    public class CMD_G2CS_ZONE_DESTINYARENA_BATTLE_LIST: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_BATTLE_LIST;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_BATTLE_LIST(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }

    public class CMD_G2CS_ZONE_DESTINYARENA_BATTLE_INFO: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_BATTLE_INFO;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_BATTLE_INFO(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }

    public class CMD_G2CS_ZONE_DESTINYARENA_BATTLE_CHECK: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_BATTLE_CHECK;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_BATTLE_CHECK(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }

    public class CMD_G2CS_ZONE_DESTINYARENA_BATTLE_BALANCE: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_BATTLE_BALANCE;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_BATTLE_BALANCE(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }

    public class CMD_G2CS_ZONE_DESTINYARENA_SWEEP: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_SWEEP;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_SWEEP(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONE_DESTINYARENA_RANK: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_RANK;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_RANK(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONE_DESTINYARENA_BALANCE_TOP: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_BALANCE_TOP;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_BALANCE_TOP(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONE_DESTINYARENA_SEASON_VOTE_LIST: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_SEASON_VOTE_LIST;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_SEASON_VOTE_LIST(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONE_DESTINYARENA_CUP_TOP3: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_CUP_TOP3;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_CUP_TOP3(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONE_DESTINYARENA_GET_PLAYER_INFO: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_GET_PLAYER_INFO;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_GET_PLAYER_INFO(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }

    /// <summary>
    /// Awake and Load both start LoadAsync without awaiting it (Coroutine), so Data keeps its
    /// previous value until the awaited Create returns.
    /// </summary>
    [ObjectSystem]
    public class ZoneDestinyArenaComponentAwakeSystem : AwakeSystem<ZoneDestinyArenaComponent>
    {
        public override void Awake(ZoneDestinyArenaComponent self)
        {
            ZoneDestinyArenaComponentSystem.LoadAsync(self).Coroutine();
        }
    }

    [ObjectSystem]
    public class ZoneDestinyArenaComponentLoadSystem : LoadSystem<ZoneDestinyArenaComponent>
    {
        public override void Load(ZoneDestinyArenaComponent self)
        {
            ZoneDestinyArenaComponentSystem.LoadAsync(self).Coroutine();
        }
    }

    /// <summary>
    /// 一骑当先 on the center server: a ladder as 跨服天梯's (ZoneDanComponentSystem) that a member
    /// enters by asking for its challengers. A duel is checked first, and both stay in battle
    /// (InBattleDict: guid, end time) until it is balanced or DestinyArenaBattleTime old; a win over
    /// a member above swaps the ranks. Every day at DestinyArenaSettleTime the ranks are settled
    /// (PreviousSeasonVersion), and a sweep pays a member's settled rank once a settlement.
    /// </summary>
    public static class ZoneDestinyArenaComponentSystem
    {
        /// <summary>
        /// The length of both top lists: the leaders of the last settlement and the leaders of the
        /// 天神异域杯 by score.
        /// </summary>
        private const int TopSize = 3;

        public static async ETTask LoadAsync(ZoneDestinyArenaComponent self)
        {
            // Disposed first, so that a reload does not leave two daily settlement timers running.
            self.Timer?.Dispose();
            self.Data = await GameplayDomain.Create<ZoneDestinyArena>(App.AppId);
            // Starts from the stored settlement time, so a member's "s" mark from before a restart
            // still matches and the sweep stays claimed.
            self.PreviousSeasonVersion = self.Data.Profile.Version;
            // Reuses the ladder's daily timer with this mode's own settle time and name.
            self.Timer = ZoneDanComponentSystem.DailyTimer(nameof(ZoneDestinyArenaComponent), CommonConfig.DestinyArenaSettleTime, () => Settle(self));
        }

        /// <summary>
        /// Runs the shared settlement first, which sets every DayRank to Rank and Version to now
        /// and saves. Only then is the new Version copied, so sweeps compare against the new
        /// settlement and each member may sweep again.
        /// </summary>
        public static async ETTask Settle(ZoneDestinyArenaComponent self)
        {
            await ZoneDanComponentSystem.Settle(self.Data);
            self.PreviousSeasonVersion = self.Data.Profile.Version;
        }

        /// <summary>
        /// A guid counts as busy only while its stored end time is still ahead. Expired entries
        /// stay in the dict but count as free, so no scan is needed. Example: end 1000 and now 999
        /// is busy; now 1000 is free.
        /// </summary>
        private static bool InBattle(ZoneDestinyArenaComponent self, string guid) => self.InBattleDict.TryGetValue(guid, out int end) && end > DateMgr.Game.Now;

        /// <summary>
        /// Returns null when the key is missing or names no member; the key parameter lets the same
        /// helper read "target".
        /// </summary>
        private static ZoneDanMember Member(ZoneDestinyArenaComponent self, DData args, string key = "id") => args.QueryString(key) is string guid ? self.Data.Members.GetMember(guid) : null;

        /// <summary>
        /// The rank is passed in so that one export serves both live ranks and settled DayRanks; a
        /// member without a team exports an empty DData.
        /// </summary>
        private static DData Export(ZoneDanMember m, int rank) => new DData("guid", m.Guid, "rank", rank, "team", m.Team ?? new DData());

        /// <summary>
        /// Applies the shared ladder rule (nearest free members above, or below for rank 1) and
        /// cuts it to DestinyArenaListSize. It is recomputed on every call, so the list a player
        /// saw may differ from the one BATTLE_CHECK tests later.
        /// </summary>
        private static IEnumerable<ZoneDanMember> Challengers(ZoneDestinyArenaComponent self, ZoneDanMember member)
        {
            return ZoneDanComponentSystem.Opponents(self.Data, member, guid => InBattle(self, guid)).Take(CommonConfig.DestinyArenaListSize);
        }

        /// <summary>
        /// Enters args.id (with args.team and args.srv when given) and lists whom it may challenge.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_BATTLE_LIST(ZoneDestinyArenaComponent self, DData args)
        {
            // Joining on every list request adds args.id on its first call and refreshes its team
            // and server. The save happens before the reply reads the rank.
            ZoneDanMember member = ZoneDanComponentSystem.Join(self.Data, args);
            await self.Data.SaveAsync();
            return new DData("rank", member.Rank, "list", Challengers(self, member).Select(m => Export(m, m.Rank)).ToList());
        }

        public static async ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_BATTLE_INFO(ZoneDestinyArenaComponent self, DData args)
        {
            ZoneDanMember member = Member(self, args);
            // Returns the member's reports, newest first as Report keeps them, or an empty list
            // before its first battle.
            return member == null ? ResponseUtil.CommonError(nameof(Localize.ZoneDan_NotJoin)) : new DData("list", member.GetDataList("r") ?? new List<DData>());
        }

        /// <summary>
        /// args.id may duel args.target when neither is in battle and it may challenge the target;
        /// both are in battle from then on.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_BATTLE_CHECK(ZoneDestinyArenaComponent self, DData args)
        {
            ZoneDanMember member = Member(self, args);
            ZoneDanMember target = Member(self, args, "target");
            if (member == null || target == null)
            {
                return ResponseUtil.CommonError(nameof(Localize.ZoneDan_NotJoin));
            }
            // Tested before the challenger rule, so a busy pair gets ZoneDan_Busy rather than
            // Battle_NotMatch.
            if (InBattle(self, member.Guid) || InBattle(self, target.Guid))
            {
                return ResponseUtil.CommonError(nameof(Localize.ZoneDan_Busy));
            }
            // The target must be among the first DestinyArenaListSize free members the ladder
            // allows. A target further away, or below for any rank above 1, is refused.
            if (!Challengers(self, member).Contains(target))
            {
                return ResponseUtil.CommonError(nameof(Localize.Battle_NotMatch));
            }
            // Both sides get the same end time. After DestinyArenaBattleTime seconds InBattle
            // treats them as free again, even if no balance arrives.
            int end = (int)DateMgr.Game.Now + CommonConfig.DestinyArenaBattleTime;
            self.InBattleDict[member.Guid] = end;
            self.InBattleDict[target.Guid] = end;
            // Each side is linked to the other, so the balance can prove that it ends this very
            // duel.
            self.DuelDict[member.Guid] = target.Guid;
            self.DuelDict[target.Guid] = member.Guid;
            return new DData("rank", member.Rank, "target", Export(target, target.Rank));
        }

        /// <summary>
        /// Ends the duel of args.id on args.target that 17203 checked last for both: a win (args.res
        /// 1) over a target still above swaps their ranks, and each gets a report.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_BATTLE_BALANCE(ZoneDestinyArenaComponent self, DData args)
        {
            ZoneDanMember member = Member(self, args);
            ZoneDanMember target = Member(self, args, "target");
            // Both links must still point at each other. A later check that paired either side
            // with someone else overwrites its link, and the older duel can then no longer be
            // balanced.
            if (member == null || target == null || self.DuelDict.GetValueOrDefault(member.Guid) != target.Guid || self.DuelDict.GetValueOrDefault(target.Guid) != member.Guid)
            {
                return ResponseUtil.CommonError(nameof(Localize.Data_Error));
            }
            // The pair is released before the result is applied, whatever that result is.
            self.InBattleDict.Remove(member.Guid);
            self.InBattleDict.Remove(target.Guid);
            self.DuelDict.Remove(member.Guid);
            self.DuelDict.Remove(target.Guid);
            // The challenger's rank before the result, returned as oldRank.
            int rank = member.Rank;
            bool win = args.QueryInt("res") == 1;
            if (win)
            {
                // Win swaps the ranks only while the target is still above. Its return value is
                // not needed, because the reply compares rank with oldRank.
                ZoneDanComponentSystem.Win(member, target);
            }
            // Both sides get a report, even on a loss. Attack 1 marks the challenger's entry and 0
            // the defender's; each entry stores that side's rank after the result.
            Report(member, target, win, 1);
            Report(target, member, !win, 0);
            await self.Data.SaveAsync();
            return new DData("rank", member.Rank, "oldRank", rank);
        }

        private static void Report(ZoneDanMember member, ZoneDanMember opponent, bool win, int attack)
        {
            // Reports are kept newest first and cut to DestinyArenaReports entries. Example: with
            // a limit of 3, the reports [c, b, a] plus a new d become [d, c, b].
            List<DData> reports = member.GetDataList("r") ?? new List<DData>();
            reports.Insert(0, new DData("time", DateMgr.Game.Now, "guid", opponent.Guid, "attack", attack, "win", win ? 1 : 0, "rank", member.Rank));
            member.Set("r", reports.Take(CommonConfig.DestinyArenaReports).ToList());
        }

        /// <summary>
        /// 扫荡: the reward (for the game server to pay) of args.id's settled rank, once a settlement.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_SWEEP(ZoneDestinyArenaComponent self, DData args)
        {
            ZoneDanMember member = Member(self, args);
            if (member == null)
            {
                return ResponseUtil.CommonError(nameof(Localize.ZoneDan_NotJoin));
            }
            // The reward row comes from the rank at the last settlement (DayRank), not from the
            // live rank.
            ZoneDanRewardConfig config = ZoneDanRewardConfigCategory.Instance.GetByRank(CommonConfig.DestinyArenaSweepType, member.DayRank);
            // A DayRank of 0, or a rank that has no reward row, is refused.
            if (member.DayRank == 0 || config == null)
            {
                return ResponseUtil.CommonError(nameof(Localize.Data_Error));
            }
            // "s" holds the settlement this member last swept. When it equals
            // PreviousSeasonVersion, this settlement is already paid.
            if (member.GetLong("s") == self.PreviousSeasonVersion)
            {
                return ResponseUtil.CommonError(nameof(Localize.Reward_Claimed));
            }
            // The claim is marked and saved before the bonus list is returned; the game server
            // pays the items, this server only records the claim.
            member.SetLong("s", self.PreviousSeasonVersion);
            await self.Data.SaveAsync();
            return new DData("rank", member.DayRank, "ver", self.PreviousSeasonVersion, "bonus", config.GetBonusInfos().Select(b => new DData("id", b.ClassId, "num", b.Amount)).ToList());
        }

        /// <summary>
        /// The ladder's first DestinyArenaRankSize members, and args.id's rank (0 when not in).
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_RANK(ZoneDestinyArenaComponent self, DData args)
        {
            // Filters by rank value, so the list can hold fewer than DestinyArenaRankSize rows
            // when ranks have gaps.
            IEnumerable<ZoneDanMember> top = self.Data.Members.Members.Where(m => m.Rank <= CommonConfig.DestinyArenaRankSize).OrderBy(m => m.Rank);
            // A caller without an id, or one who has not joined, still gets the list, with rank 0.
            return new DData("rank", Member(self, args)?.Rank ?? 0, "list", top.Select(m => Export(m, m.Rank)).ToList());
        }

        /// <summary>
        /// The first three of the last settlement.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_BALANCE_TOP(ZoneDestinyArenaComponent self, DData args)
        {
            // DayRank > 0 skips members who have no settled rank.
            IEnumerable<ZoneDanMember> top = self.Data.Members.Members.Where(m => m.DayRank > 0 && m.DayRank <= TopSize).OrderBy(m => m.DayRank);
            return new DData("ver", self.PreviousSeasonVersion, "list", top.Select(m => Export(m, m.DayRank)).ToList());
        }

        /// <summary>
        /// The votes of each round of this season's 天神异域杯 put to the vote, by side, and the round's
        /// winner.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_SEASON_VOTE_LIST(ZoneDestinyArenaComponent self, DData args)
        {
            // Reads the 天神异域杯's ZoneCup directly. Rounds with no vote match are left out, and a
            // match's winner keeps its default until PlayRound sets it.
            ZoneCup cup = ZoneDestinyArenaCupComponent.Instance.Data;
            var list = new List<DData>();
            for (int round = 1; round <= CommonConfig.ZoneCupRounds; round++)
            {
                if (cup.VoteMatches.GetMatch(round) is ZoneCupMatch match)
                {
                    list.Add(new DData("round", round, "vote1", match.Vote1, "vote2", match.Vote2, "winner", match.Winner));
                }
            }
            return new DData("ver", cup.Profile.Version, "list", list);
        }

        /// <summary>
        /// The first three of this season's 天神异域杯 by score.
        /// </summary>
        public static ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_CUP_TOP3(ZoneDestinyArenaComponent self, DData args)
        {
            // Uses the same score-then-No ranking as the cup's rank command, cut to TopSize.
            return ZoneCupComponentSystem.CMD_G2CS_ZONECUP_DAN_RANK(ZoneDestinyArenaCupComponent.Instance.Data, args, TopSize);
        }

        public static async ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_GET_PLAYER_INFO(ZoneDestinyArenaComponent self, DData args)
        {
            ZoneDanMember m = Member(self, args);
            if (m == null)
            {
                return ResponseUtil.CommonError(nameof(Localize.ZoneDan_NotJoin));
            }
            // swept is 1 only when a settlement exists (PreviousSeasonVersion is not 0) and this
            // member's "s" matches it. battle follows InBattle's end time.
            return new DData("guid", m.Guid, "rank", m.Rank, "best", m.Best, "dayRank", m.DayRank, "team", m.Team ?? new DData(), "battle", InBattle(self, m.Guid) ? 1 : 0, "swept", self.PreviousSeasonVersion != 0 && m.GetLong("s") == self.PreviousSeasonVersion ? 1 : 0);
        }
    }
}
