using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Every handler in this file is stateless. It resolves the component singleton when the call
    /// arrives and passes args through unchanged, so the reply is whatever the system method
    /// returns.
    /// </summary>
    public class CMD_G2CS_ZONECUP_VOTE: AInnerCommand
    {
        /// <summary>
        /// The message ID is the routing key and must not collide with any other inner handler. Cup
        /// handlers here use IDs between 9213 and 9222, declared out of numeric order.
        /// </summary>
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONECUP_VOTE;

        /// <summary>
        /// Commands return a reply payload to the sender. Messages (AInnerMessage) return only an
        /// ETTask and send nothing back.
        /// </summary>
        public override ETTask<DData> Handle(DData args)
        {
            return ZoneCupComponentSystem.CMD_G2CS_ZONECUP_VOTE(SingleComponent<ZoneCupComponent>.Instance, args);
        }
    }
    public class CMD_G2CS_ZONECUP_VOTE_LIST: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONECUP_VOTE_LIST;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneCupComponentSystem.CMD_G2CS_ZONECUP_VOTE_LIST(SingleComponent<ZoneCupComponent>.Instance, args);
        }
    }

    public class CMD_G2CS_ZONECUP_VOTE_MATCH: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONECUP_VOTE_MATCH;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneCupComponentSystem.CMD_G2CS_ZONECUP_VOTE_MATCH(SingleComponent<ZoneCupComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONECUP_MY_MATCH: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONECUP_MY_MATCH;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneCupComponentSystem.CMD_G2CS_ZONECUP_MY_MATCH(SingleComponent<ZoneCupComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONECUP_UPDATE_TEAM: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONECUP_UPDATE_TEAM;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneCupComponentSystem.CMD_G2CS_ZONECUP_UPDATE_TEAM(SingleComponent<ZoneCupComponent>.Instance, args);
        }
    }
    /// <summary>
    /// 9217 and 9218 are declared after 9219 and 9220. Keep each class paired with its own ID when
    /// reordering.
    /// </summary>
    public class CMD_G2CS_ZONECUP_LOAD_GROUPS: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONECUP_LOAD_GROUPS;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneCupComponentSystem.CMD_G2CS_ZONECUP_LOAD_GROUPS(SingleComponent<ZoneCupComponent>.Instance, args);
        }
    }
    public class CMD_G2CS_ZONECUP_LOAD_MATCH: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONECUP_LOAD_MATCH;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneCupComponentSystem.CMD_G2CS_ZONECUP_LOAD_MATCH(SingleComponent<ZoneCupComponent>.Instance, args);
        }
    }
    public class CMD_G2CS_ZONECUP_DAN_RANK: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONECUP_DAN_RANK;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneCupComponentSystem.CMD_G2CS_ZONECUP_DAN_RANK(SingleComponent<ZoneCupComponent>.Instance, args);
        }
    }
    
    
    /// <summary>
    /// Unlike the commands above, this one is handled by CupMatchComponent rather than
    /// ZoneCupComponent. The base class supplies the Role and the me string before Process runs.
    /// </summary>
    public class CMD_CS2G_ZONECUP_VOTE : AInnerZoneRoleCommand
    {
        public override ushort MsgID => IMSGID.CMD_CS2G_ZONECUP_VOTE;
        protected override ETTask<DData> Process(Role role, string me, DData args)
        {
            return CupMatchSystem.CMD_CS2G_ZONECUP_VOTE(SingleComponent<CupMatchComponent>.Instance, role, me, args);
        }
    }

    [ObjectSystem]
    public class ZoneCupComponentAwakeSystem : AwakeSystem<ZoneCupComponent>
    {
        public override void Awake(ZoneCupComponent self)
        {
            ZoneCupComponentSystem.LoadAsync(self).Coroutine();
        }
    }

    [ObjectSystem]
    public class ZoneCupComponentLoadSystem : LoadSystem<ZoneCupComponent>
    {
        public override void Load(ZoneCupComponent self)
        {
            ZoneCupComponentSystem.LoadAsync(self).Coroutine();
        }
    }

    /// <summary>
    /// 全服杯赛 on the center server, one cup a week. On Monday the ladder's members ranked 1..256
    /// enter with No = rank, in groups of 16; from Tuesday each day plays one round (Profile.State
    /// is the last played), where No meets ((No - 1) xor round) + 1 of the same group, or has a
    /// bye, and the stronger team (Team.power) more likely wins. The match of the next round's two
    /// highest scores is open to votes until it is played; the voters' game servers then get
    /// 9216, and each member's 9212.
    /// </summary>
    public static class ZoneCupComponentSystem
    {
        private const int GroupSize = 16;

        /// <summary>
        /// Loads this zone's (App.AppId) cup and starts the week's timer.
        /// </summary>
        public static async ETTask LoadAsync(ZoneCupComponent self)
        {
            self.Timer?.Dispose();
            self.Data = await GameplayDomain.Create<ZoneCup>(App.AppId);
            self.Timer = StartTimer(nameof(ZoneCupComponent), round => round == 0 ? Reset(self) : PlayRound(self, round));
        }

        /// <summary>
        /// The week's timer: handler(0) on Monday 00:00, handler(round) at each round's time.
        /// </summary>
        public static ChainTimer StartTimer(string name, Func<int, ETTask> handler)
        {
            long week = DateMgr.Game.GetOffsetTime(DateMgr.Game.GetDayStartTime(), 1 - DateMgr.Game.GetDayOfWeek(), TimeUnitType.Day);
            ChainTimer timer = ChainTimer.Create(name).SetTime(week).SetInterval(1, TimeUnitType.Week).ConfigSkipNode(true).AddNode(0, 0);
            for (int round = 1; round <= CommonConfig.ZoneCupRounds; round++)
            {
                timer.AddNode(round * 86400 + CommonConfig.ZoneCupRoundTime, round);
            }
            timer.SetHandler(t => handler(t.State).Coroutine()).Start();
            return timer;
        }

        public static ETTask Reset(ZoneCupComponent self) => Reset(self.Data, ZoneDanComponent.Instance.Data, 0);

        public static ETTask PlayRound(ZoneCupComponent self, int round) => PlayRound(self.Data, ZoneDanComponent.Instance.Data, 0, round);

        /// <summary>
        /// A new cup of the ladder's top members; every game server of the ladder gets 9221. The
        /// notices of a cup with shift go that much above 9221, 9216 and 9212.
        /// </summary>
        public static async ETTask Reset(ZoneCup cup, ZoneDan ladder, int shift)
        {
            cup.Members.Clear();
            cup.VoteMatches.Clear();
            cup.VoteUsers.Clear();
            foreach (ZoneDanMember dan in ladder.Members.Members.Where(m => m.Rank <= cup.Members.Members.Length))
            {
                cup.Members.AddMember(dan.Guid, dan.Rank, 0).Team = dan.Team ?? new DData();
            }
            cup.Members.RefreshMembers();
            cup.Profile.Version = DateMgr.Game.Now;
            cup.Profile.State = 0;
            OpenVote(cup, 1);
            await cup.SaveAsync();
            foreach (string srv in ladder.Members.Members.Select(m => m.Server).Where(s => s != null).Distinct())
            {
                await Notify(srv, (ushort)(IMSGID.MSG_CS2G_ZONECUP_RESET + shift), new DData("ver", cup.Profile.Version));
            }
        }

        /// <summary>
        /// Plays the round after the last played one, at round's node or later: a round whose node
        /// was missed (the server down) is played at the next node.
        /// </summary>
        public static async ETTask PlayRound(ZoneCup cup, ZoneDan ladder, int shift, int round)
        {
            if (cup.Profile.Version == 0 || cup.Profile.State >= round)
            {
                return;
            }
            round = cup.Profile.State + 1;
            int[] wins = new int[cup.Members.Members.Length];
            foreach ((ZoneCupMember a, ZoneCupMember b) in Pairs(cup, round).ToList())
            {
                ZoneCupMember winner = b == null || new Random(Seed(cup, round, a.No)).NextInt64(Power(a) + Power(b)) < Power(a) ? a : b;
                winner.Score += CommonConfig.ZoneCupWinScore;
                winner.WinTimes++;
                wins[winner.No - 1] = 1;
                a.Opponent = b?.No ?? 0;
                if (b != null)
                {
                    b.Opponent = a.No;
                }
            }
            cup.Profile.SetScoreRound(round, wins);
            cup.Profile.State = round;
            ZoneCupMatch match = cup.VoteMatches.GetMatch(round);
            if (match != null)
            {
                match.Winner = wins[cup.Members.GetMember(match.Guid1).No - 1] == 1 ? 1 : 2;
            }
            if (round < CommonConfig.ZoneCupRounds)
            {
                OpenVote(cup, round + 1);
            }
            await cup.SaveAsync();
            foreach (var kv in match?.GetData("v") ?? new DData())
            {
                (int target, int num) = cup.VoteUsers.GetVote(kv.Key);
                await Notify((string)kv.Value, (ushort)(IMSGID.CMD_CS2G_ZONECUP_VOTE + shift), new DData("roleid", kv.Key, "ssid", round, "result", target == match.Winner ? 1 : 0, "move", target == match.Winner ? num * CommonConfig.ZoneCupVoteOdds : 0));
            }
            foreach (ZoneCupMember member in cup.Members.Values)
            {
                if (ladder.Members.GetMember(member.Guid)?.Server is string srv)
                {
                    await Notify(srv, (ushort)(IMSGID.MSG_CS2G_ZONECUP_SYNC_REMOTE + shift), new DData("roleid", member.Guid, "no", member.No, "score", member.Score, "wins", member.WinTimes));
                }
            }
        }

        /// <summary>
        /// The round's matches (a, b) with a.No below b.No; b is null for a bye.
        /// </summary>
        private static IEnumerable<(ZoneCupMember a, ZoneCupMember b)> Pairs(ZoneCup cup, int round)
        {
            foreach (ZoneCupMember a in cup.Members.Members)
            {
                ZoneCupMember b = a == null ? null : cup.Members.GetMember(((a.No - 1) ^ round) + 1);
                if (a != null && (b == null || a.No < b.No))
                {
                    yield return (a, b);
                }
            }
        }

        /// <summary>
        /// The seed that decides (and replays) the round's match of the lower No.
        /// </summary>
        private static int Seed(ZoneCup cup, int round, int no) => (int)cup.Profile.Version * 31 + round * 256 + no;

        private static long Power(ZoneCupMember member) => member.Team.QueryLong("power") + 1;

        private static IEnumerable<ZoneCupMember> Group(ZoneCup cup, int group) => cup.Members.Members.Skip(group * GroupSize).Take(GroupSize).Where(m => m != null);

        private static void OpenVote(ZoneCup cup, int round)
        {
            (ZoneCupMember a, ZoneCupMember b) = Pairs(cup, round).Where(p => p.b != null).OrderByDescending(p => p.a.Score + p.b.Score).FirstOrDefault();
            if (a != null)
            {
                cup.VoteMatches.AddMatch(round, new DData("ver", (int)cup.Profile.Version, "p1", a.Guid, "p2", a.Team, "p3", b.Guid, "p4", b.Team, "p5", (long)Seed(cup, round, a.No)));
            }
        }

        /// <summary>
        /// Sends to a game server; one that fails is logged and skipped.
        /// </summary>
        private static async ETTask Notify(string srv, ushort msgId, DData args)
        {
            try
            {
                await InnerCommand.Send(srv, msgId, args);
            }
            catch (Exception e)
            {
                Log.Error($"ZoneCup {msgId} to {srv}: {e.Message}");
            }
        }

        public static DData ExportMember(ZoneCupMember m) => new DData("no", m.No, "guid", m.Guid, "score", m.Score, "wins", m.WinTimes, "team", m.Team);

        private static DData ExportMatch(int round, ZoneCupMatch m) => new DData("round", round, "guid1", m.Guid1, "team1", m.Team1, "vote1", m.Vote1, "guid2", m.Guid2, "team2", m.Team2, "vote2", m.Vote2, "winner", m.Winner);

        /// <summary>
        /// 同步组队: the member args.id fights with args.team from now on; anyone else is ignored.
        /// </summary>
        public static async ETTask MSG_G2CS_ZONECUP_SYNC_REMOTE(ZoneCupComponent self, DData args)
        {
            await CMD_G2CS_ZONECUP_UPDATE_TEAM(self.Data, args);
        }

        public static ETTask<DData> CMD_G2CS_ZONECUP_UPDATE_TEAM(ZoneCupComponent self, DData args) => CMD_G2CS_ZONECUP_UPDATE_TEAM(self.Data, args);

        public static ETTask<DData> CMD_G2CS_ZONECUP_VOTE(ZoneCupComponent self, DData args) => CMD_G2CS_ZONECUP_VOTE(self.Data, args);

        public static ETTask<DData> CMD_G2CS_ZONECUP_VOTE_LIST(ZoneCupComponent self, DData args) => CMD_G2CS_ZONECUP_VOTE_LIST(self.Data, args);

        public static ETTask<DData> CMD_G2CS_ZONECUP_VOTE_MATCH(ZoneCupComponent self, DData args) => CMD_G2CS_ZONECUP_VOTE_MATCH(self.Data, args);

        public static ETTask<DData> CMD_G2CS_ZONECUP_LOAD_GROUPS(ZoneCupComponent self, DData args) => CMD_G2CS_ZONECUP_LOAD_GROUPS(self.Data, args);

        public static ETTask<DData> CMD_G2CS_ZONECUP_LOAD_MATCH(ZoneCupComponent self, DData args) => CMD_G2CS_ZONECUP_LOAD_MATCH(self.Data, args);

        public static ETTask<DData> CMD_G2CS_ZONECUP_MY_MATCH(ZoneCupComponent self, DData args) => CMD_G2CS_ZONECUP_MY_MATCH(self.Data, args);

        public static ETTask<DData> CMD_G2CS_ZONECUP_DAN_RANK(ZoneCupComponent self, DData args) => CMD_G2CS_ZONECUP_DAN_RANK(self.Data, args, CommonConfig.ZoneCupRankSize);

        /// <summary>
        /// The member args.id fights with args.team from now on.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONECUP_UPDATE_TEAM(ZoneCup cup, DData args)
        {
            ZoneCupMember member = cup.Members.GetMember(args.QueryString("id"));
            if (member != null && args.QueryData("team") is DData team)
            {
                member.Team = team;
                await cup.SaveAsync();
            }
            return member == null ? ResponseUtil.CommonError(nameof(Localize.Data_Error)) : new DData("team", member.Team);
        }

        /// <summary>
        /// args.id puts args.num on side args.target (1 or 2) of the open match, once a round.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONECUP_VOTE(ZoneCup cup, DData args)
        {
            string id = args.QueryString("id");
            int target = args.QueryInt("target");
            int num = args.QueryInt("num");
            ZoneCupMatch match = cup.VoteMatches.GetMatch(cup.Profile.State + 1);
            if (match == null || target < 1 || target > 2 || num <= 0)
            {
                return ResponseUtil.CommonError(nameof(Localize.Data_Error));
            }
            // The voters of the match, each with its game server.
            DData voters = match.GetData("v") ?? new DData();
            if (voters.ContainsKey(id))
            {
                return ResponseUtil.CommonError(nameof(Localize.ZoneCup_Voted));
            }
            voters.SetString(id, args.QueryString("srv"));
            match.SetData("v", voters);
            if (target == 1)
            {
                match.Vote1 += num;
            }
            else
            {
                match.Vote2 += num;
            }
            cup.VoteUsers.SetVote(id, target, num);
            await cup.SaveAsync();
            return ExportMatch(cup.Profile.State + 1, match);
        }

        /// <summary>
        /// The match open to votes, or {} when none is.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONECUP_VOTE_LIST(ZoneCup cup, DData args)
        {
            ZoneCupMatch match = cup.VoteMatches.GetMatch(cup.Profile.State + 1);
            return match == null ? new DData() : ExportMatch(cup.Profile.State + 1, match);
        }

        /// <summary>
        /// Every match of the cup put to the vote, and args.id's last vote (target, num).
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONECUP_VOTE_MATCH(ZoneCup cup, DData args)
        {
            var list = new List<DData>();
            for (int round = 1; round <= CommonConfig.ZoneCupRounds; round++)
            {
                if (cup.VoteMatches.GetMatch(round) is ZoneCupMatch match)
                {
                    list.Add(ExportMatch(round, match));
                }
            }
            (int target, int num) = cup.VoteUsers.GetVote(args.QueryString("id"));
            return new DData("list", list, "target", target, "num", num);
        }

        /// <summary>
        /// The members of group args.group (from 0) by No.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONECUP_LOAD_GROUPS(ZoneCup cup, DData args)
        {
            int group = args.QueryInt("group");
            return new DData("ver", cup.Profile.Version, "round", cup.Profile.State, "group", group, "list", Group(cup, group).Select(ExportMember).ToList());
        }

        /// <summary>
        /// 挑战预加载: args.id's match of the next round, with the seed it is played with.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONECUP_LOAD_MATCH(ZoneCup cup, DData args)
        {
            ZoneCupMember member = cup.Members.GetMember(args.QueryString("id"));
            int round = cup.Profile.State + 1;
            if (member == null || round > CommonConfig.ZoneCupRounds)
            {
                return ResponseUtil.CommonError(nameof(Localize.Data_Error));
            }
            ZoneCupMember opponent = cup.Members.GetMember(((member.No - 1) ^ round) + 1);
            DData reply = new DData("round", round, "seed", Seed(cup, round, Math.Min(member.No, opponent?.No ?? member.No)), "team", member.Team);
            if (opponent != null)
            {
                reply.SetData("opponent", ExportMember(opponent));
            }
            return reply;
        }

        /// <summary>
        /// args.id's played rounds (opponent, win 1 or 0), score, wins and its group's top 3.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONECUP_MY_MATCH(ZoneCup cup, DData args)
        {
            ZoneCupMember member = cup.Members.GetMember(args.QueryString("id"));
            if (member == null)
            {
                return ResponseUtil.CommonError(nameof(Localize.Data_Error));
            }
            var list = new List<DData>();
            for (int round = 1; round <= cup.Profile.State; round++)
            {
                list.Add(new DData("round", round, "opponent", cup.Members.GetMember(((member.No - 1) ^ round) + 1)?.Guid ?? "", "win", cup.Profile.GetScoreRoundSlot(round, member.No - 1)));
            }
            List<DData> top = Group(cup, (member.No - 1) / GroupSize).OrderByDescending(m => m.Score).ThenBy(m => m.No).Take(3).Select(ExportMember).ToList();
            return new DData("list", list, "score", member.Score, "wins", member.WinTimes, "top", top);
        }

        /// <summary>
        /// 全区单人杯赛积分排行榜: the first size members by score, then No.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONECUP_DAN_RANK(ZoneCup cup, DData args, int size)
        {
            return new DData("list", cup.Members.Values.Cast<ZoneCupMember>().OrderByDescending(m => m.Score).ThenBy(m => m.No).Take(size).Select(ExportMember).ToList());
        }
    }
}
