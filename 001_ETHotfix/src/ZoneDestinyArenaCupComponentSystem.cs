/*
 * Wires the 天神异域杯 into the shared cup code on the center server. Most handler classes forward
 * game-server requests to ZoneDestinyArenaCupComponentSystem, which has no cup rules of its own:
 * it hands its ZoneDestinyArenaCup data, the 一骑当先 ladder and a fixed message shift to
 * ZoneCupComponentSystem. As a result this cup shares the weekly timer, pairing, vote, notice and
 * ranking logic of the 全服杯赛. Three handlers instead go to DestinyArenaCupMatchSystem with a
 * DestinyArenaCupMatchComponent. Every center-side method reads self.Data, which LoadAsync fills.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A team sync from a game server; it updates the member's team in this cup, not in the 全服杯赛.
    /// </summary>
    public class MSG_G2CS_ZONEDESTINYARENACUP_SYNC_REMOTE : AInnerMessage
    {
        public override ushort MsgID => IMSGID.MSG_G2CS_ZONEDESTINYARENACUP_SYNC_REMOTE;

        protected override ETTask Process(DData args)
        {
            return ZoneDestinyArenaCupComponentSystem.MSG_G2CS_ZONEDESTINYARENACUP_SYNC_REMOTE(SingleComponent<ZoneDestinyArenaCupComponent>.Instance, args);
        }
    }
    
    /// <summary>
    /// Unlike the handlers around it, this one, the reset below and the vote command further down
    /// go to DestinyArenaCupMatchSystem.
    /// </summary>
    public class MSG_CS2G_ZONEDESTINYARENACUP_SYNC_REMOTE : AInnerMessage
    {
        public override ushort MsgID => IMSGID.MSG_CS2G_ZONEDESTINYARENACUP_SYNC_REMOTE;

        protected override ETTask Process(DData args)
        {
            return DestinyArenaCupMatchSystem.MSG_CS2G_ZONEDESTINYARENACUP_SYNC_REMOTE(SingleComponent<DestinyArenaCupMatchComponent>.Instance, args);
        }
    }
    
    public class MSG_CS2G_ZONEDESTINYARENACUP_RESET : AInnerMessage
    {
        public override ushort MsgID => IMSGID.MSG_CS2G_ZONEDESTINYARENACUP_RESET;

        protected override ETTask Process(DData args)
        {
            return DestinyArenaCupMatchSystem.MSG_CS2G_ZONEDESTINYARENACUP_RESET(SingleComponent<DestinyArenaCupMatchComponent>.Instance, args);
        }
    }
    
    /// <summary>
    /// A vote here names the player voted for; the system method turns it into a side number.
    /// </summary>
    public class CMD_G2CS_ZONE_DESTINYARENA_CUP_VOTE: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_CUP_VOTE;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaCupComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_CUP_VOTE(SingleComponent<ZoneDestinyArenaCupComponent>.Instance, args);
        }
    }
    public class CMD_G2CS_ZONE_DESTINYARENA_CUP_VOTE_LIST: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_CUP_VOTE_LIST;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaCupComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_CUP_VOTE_LIST(SingleComponent<ZoneDestinyArenaCupComponent>.Instance, args);
        }
    }

    public class CMD_G2CS_ZONE_DESTINYARENA_CUP_VOTE_MATCH: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_CUP_VOTE_MATCH;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaCupComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_CUP_VOTE_MATCH(SingleComponent<ZoneDestinyArenaCupComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONE_DESTINYARENA_CUP_LOAD_GROUPS: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_CUP_LOAD_GROUPS;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaCupComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_CUP_LOAD_GROUPS(SingleComponent<ZoneDestinyArenaCupComponent>.Instance, args);
        }
    }
    public class CMD_G2CS_ZONE_DESTINYARENA_CUP_LOAD_MATCH: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_CUP_LOAD_MATCH;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaCupComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_CUP_LOAD_MATCH(SingleComponent<ZoneDestinyArenaCupComponent>.Instance, args);
        }
    }
    public class CMD_G2CS_ZONE_DESTINYARENA_CUP_MY_MATCH: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_CUP_MY_MATCH;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaCupComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_CUP_MY_MATCH(SingleComponent<ZoneDestinyArenaCupComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONE_DESTINYARENA_CUP_UPDATE_TEAM: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_CUP_UPDATE_TEAM;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaCupComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_CUP_UPDATE_TEAM(SingleComponent<ZoneDestinyArenaCupComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONE_DESTINYARENA_CUP_RANK: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DESTINYARENA_CUP_RANK;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaCupComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_CUP_RANK(SingleComponent<ZoneDestinyArenaCupComponent>.Instance, args);
        }
    }
    
    /// <summary>
    /// AInnerZoneRoleCommand supplies the role and me, which are passed along with args to
    /// DestinyArenaCupMatchSystem.
    /// </summary>
    public class CMD_CS2G_ZONEDESTINYARENACUP_VOTE : AInnerZoneRoleCommand
    {
        public override ushort MsgID => IMSGID.CMD_CS2G_ZONEDESTINYARENACUP_VOTE;
        protected override ETTask<DData> Process(Role role, string me, DData args)
        {
            return DestinyArenaCupMatchSystem.CMD_CS2G_ZONEDESTINYARENACUP_VOTE(SingleComponent<DestinyArenaCupMatchComponent>.Instance, role, me, args);
        }
    }

    /// <summary>
    /// Both awake and reload rebuild the cup data and its weekly timer through LoadAsync, without
    /// awaiting it.
    /// </summary>
    [ObjectSystem]
    public class ZoneDestinyArenaCupComponentAwakeSystem : AwakeSystem<ZoneDestinyArenaCupComponent>
    {
        public override void Awake(ZoneDestinyArenaCupComponent self)
        {
            ZoneDestinyArenaCupComponentSystem.LoadAsync(self).Coroutine();
        }
    }

    [ObjectSystem]
    public class ZoneDestinyArenaCupComponentLoadSystem : LoadSystem<ZoneDestinyArenaCupComponent>
    {
        public override void Load(ZoneDestinyArenaCupComponent self)
        {
            ZoneDestinyArenaCupComponentSystem.LoadAsync(self).Coroutine();
        }
    }

    /// <summary>
    /// 天神异域杯 on the center server: the 全服杯赛 (ZoneCupComponentSystem) of the 一骑当先 ladder,
    /// whose notices to game servers stand 7994 above the cup's (17215 reset, 17210 vote result,
    /// 17206 standing). A vote names the player it is for.
    /// </summary>
    public static class ZoneDestinyArenaCupComponentSystem
    {
        /// <summary>
        /// Added to every message ID that the shared cup code sends for this cup, so that its
        /// notices reach separate handlers from the 全服杯赛's.
        /// </summary>
        private const int Shift = 7994;

        /// <summary>
        /// Read on each call, so Reset and PlayRound see the 一骑当先 ladder's current ranks and
        /// servers rather than those at load time.
        /// </summary>
        private static ZoneDan Ladder => ZoneDestinyArenaComponent.Instance.Data;

        public static async ETTask LoadAsync(ZoneDestinyArenaCupComponent self)
        {
            // Disposed first, so that a reload does not keep an older weekly timer firing.
            self.Timer?.Dispose();
            self.Data = await GameplayDomain.Create<ZoneDestinyArenaCup>(App.AppId);
            // Node 0 is the weekly start that seeds a new cup; nodes 1 and up play rounds, and
            // PlayRound skips any round already played.
            self.Timer = ZoneCupComponentSystem.StartTimer(nameof(ZoneDestinyArenaCupComponent), round => round == 0 ? Reset(self) : PlayRound(self, round));
        }

        /// <summary>
        /// The shared Reset enters the ladder members whose Rank fits the cup's member slots, so
        /// this cup is seeded by 一骑当先 ranks.
        /// </summary>
        public static ETTask Reset(ZoneDestinyArenaCupComponent self) => ZoneCupComponentSystem.Reset(self.Data, Ladder, Shift);

        /// <summary>
        /// Any notices this round sends go to the servers recorded on the 一骑当先 ladder's members.
        /// </summary>
        public static ETTask PlayRound(ZoneDestinyArenaCupComponent self, int round) => ZoneCupComponentSystem.PlayRound(self.Data, Ladder, Shift, round);

        public static async ETTask MSG_G2CS_ZONEDESTINYARENACUP_SYNC_REMOTE(ZoneDestinyArenaCupComponent self, DData args)
        {
            // The reply of the team update is dropped, since a message handler returns none.
            await ZoneCupComponentSystem.CMD_G2CS_ZONECUP_UPDATE_TEAM(self.Data, args);
        }

        /// <summary>
        /// args.id puts args.num on args.target, a player of the open match, once a round.
        /// </summary>
        public static ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_CUP_VOTE(ZoneDestinyArenaCupComponent self, DData args)
        {
            // The open match belongs to the round after the last one played (State + 1); it is
            // null when no vote is open.
            ZoneCupMatch match = self.Data.VoteMatches.GetMatch(self.Data.Profile.State + 1);
            string target = args.QueryString("target");
            // Turns a player's guid into the side number the shared vote expects: Guid1 gives 1,
            // Guid2 gives 2, anything else gives 0. Side 0 is rejected by the shared vote as
            // Data_Error, and so is a call with no open match. Example: a target equal to
            // match.Guid2 gives side 2.
            int side = target != null && target == match?.Guid1 ? 1 : target != null && target == match?.Guid2 ? 2 : 0;
            // The vote is built from args, so id, num and srv carry over; only its target is
            // replaced by the side.
            DData vote = new DData(args);
            vote.SetInt("target", side);
            return ZoneCupComponentSystem.CMD_G2CS_ZONECUP_VOTE(self.Data, vote);
        }

        /// <summary>
        /// The open match, exported with the guids of both sides; an empty DData when no vote is
        /// open.
        /// </summary>
        public static ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_CUP_VOTE_LIST(ZoneDestinyArenaCupComponent self, DData args) => ZoneCupComponentSystem.CMD_G2CS_ZONECUP_VOTE_LIST(self.Data, args);

        public static ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_CUP_VOTE_MATCH(ZoneDestinyArenaCupComponent self, DData args) => ZoneCupComponentSystem.CMD_G2CS_ZONECUP_VOTE_MATCH(self.Data, args);

        public static ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_CUP_LOAD_GROUPS(ZoneDestinyArenaCupComponent self, DData args) => ZoneCupComponentSystem.CMD_G2CS_ZONECUP_LOAD_GROUPS(self.Data, args);

        /// <summary>
        /// Returns the next round's pairing and the seed it will be played with, computed as for
        /// the 全服杯赛.
        /// </summary>
        public static ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_CUP_LOAD_MATCH(ZoneDestinyArenaCupComponent self, DData args) => ZoneCupComponentSystem.CMD_G2CS_ZONECUP_LOAD_MATCH(self.Data, args);

        public static ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_CUP_MY_MATCH(ZoneDestinyArenaCupComponent self, DData args) => ZoneCupComponentSystem.CMD_G2CS_ZONECUP_MY_MATCH(self.Data, args);

        public static ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_CUP_UPDATE_TEAM(ZoneDestinyArenaCupComponent self, DData args) => ZoneCupComponentSystem.CMD_G2CS_ZONECUP_UPDATE_TEAM(self.Data, args);

        /// <summary>
        /// Ranks by score and then No, with ZoneCupRankSize rows, as the 全服杯赛's rank does.
        /// </summary>
        public static ETTask<DData> CMD_G2CS_ZONE_DESTINYARENA_CUP_RANK(ZoneDestinyArenaCupComponent self, DData args) => ZoneCupComponentSystem.CMD_G2CS_ZONECUP_DAN_RANK(self.Data, args, CommonConfig.ZoneCupRankSize);
    }
}
