/*
 * Eight Wandeng activity commands follow one pattern. Each reads the activity id from args, asks
 * the single ZoneThemeComponent for the ZTheme_Wandeng handler registered under that id, then
 * awaits the matching handler method with the args unchanged. If the component instance is null,
 * the null-conditional call yields null. If the lookup returns null, the result is the same. In
 * both cases the command replies accepted false with reason activity_unavailable instead of
 * calling anything. The only difference between the classes is which handler method they invoke.
 */
using ETModel;

namespace ETHotfix
{
    public sealed class CMD_G2CS_WANDENG_QUERY : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_WANDENG_QUERY;

        public override async ETTask<DData> Handle(DData args)
        {
            // The id picks which Wandeng activity instance answers; an id with no handler gets the
            // activity_unavailable reply, never an exception from this code.
            ZTheme_Wandeng handler = SingleComponent<ZoneThemeComponent>.Instance?.GetHandler<ZTheme_Wandeng>(args.QueryInt("id"));
            return handler == null ? new DData("accepted", false, "reason", "activity_unavailable") : await handler.QueryDaily(args);
        }
    }

    /// <summary>
    /// Rank lookups go to QueryRank, with the same id-based handler selection and the same
    /// unavailable reply.
    /// </summary>
    public sealed class CMD_G2CS_WANDENG_RANK : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_WANDENG_RANK;

        public override async ETTask<DData> Handle(DData args)
        {
            ZTheme_Wandeng handler = SingleComponent<ZoneThemeComponent>.Instance?.GetHandler<ZTheme_Wandeng>(args.QueryInt("id"));
            return handler == null ? new DData("accepted", false, "reason", "activity_unavailable") : await handler.QueryRank(args);
        }
    }

    /// <summary>
    /// Score updates are forwarded to UpdateScore; when the activity is missing, the update is
    /// rejected here, not kept for later.
    /// </summary>
    public sealed class CMD_G2CS_WANDENG_SCORE : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_WANDENG_SCORE;

        public override async ETTask<DData> Handle(DData args)
        {
            ZTheme_Wandeng handler = SingleComponent<ZoneThemeComponent>.Instance?.GetHandler<ZTheme_Wandeng>(args.QueryInt("id"));
            return handler == null ? new DData("accepted", false, "reason", "activity_unavailable") : await handler.UpdateScore(args);
        }
    }

    /// <summary>
    /// Box reward claims go to ClaimBox, which alone decides whether the claim succeeds.
    /// </summary>
    public sealed class CMD_G2CS_WANDENG_BOX_BONUS : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_WANDENG_BOX_BONUS;

        public override async ETTask<DData> Handle(DData args)
        {
            ZTheme_Wandeng handler = SingleComponent<ZoneThemeComponent>.Instance?.GetHandler<ZTheme_Wandeng>(args.QueryInt("id"));
            return handler == null ? new DData("accepted", false, "reason", "activity_unavailable") : await handler.ClaimBox(args);
        }
    }

    /// <summary>
    /// Member snapshot requests are forwarded to SnapshotMembers on the id's handler.
    /// </summary>
    public sealed class CMD_G2CS_WANDENG_SNAPSHOT : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_WANDENG_SNAPSHOT;

        public override async ETTask<DData> Handle(DData args)
        {
            ZTheme_Wandeng handler = SingleComponent<ZoneThemeComponent>.Instance?.GetHandler<ZTheme_Wandeng>(args.QueryInt("id"));
            return handler == null ? new DData("accepted", false, "reason", "activity_unavailable") : await handler.SnapshotMembers(args);
        }
    }

    /// <summary>
    /// Membership changes are forwarded to ChangeMember on the id's handler.
    /// </summary>
    public sealed class CMD_G2CS_WANDENG_MEMBER : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_WANDENG_MEMBER;

        public override async ETTask<DData> Handle(DData args)
        {
            ZTheme_Wandeng handler = SingleComponent<ZoneThemeComponent>.Instance?.GetHandler<ZTheme_Wandeng>(args.QueryInt("id"));
            return handler == null ? new DData("accepted", false, "reason", "activity_unavailable") : await handler.ChangeMember(args);
        }
    }

    /// <summary>
    /// Guard win confirmations are forwarded to ConfirmWin on the id's handler.
    /// </summary>
    public sealed class CMD_G2CS_WANDENG_GUARD_WIN : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_WANDENG_GUARD_WIN;

        public override async ETTask<DData> Handle(DData args)
        {
            ZTheme_Wandeng handler = SingleComponent<ZoneThemeComponent>.Instance?.GetHandler<ZTheme_Wandeng>(args.QueryInt("id"));
            return handler == null ? new DData("accepted", false, "reason", "activity_unavailable") : await handler.ConfirmWin(args);
        }
    }

    /// <summary>
    /// Fence acknowledgements go to FenceAck on the same handler that owns the activity id.
    /// </summary>
    public sealed class CMD_G2CS_WANDENG_FENCE_ACK : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_WANDENG_FENCE_ACK;

        public override async ETTask<DData> Handle(DData args)
        {
            ZTheme_Wandeng handler = SingleComponent<ZoneThemeComponent>.Instance?.GetHandler<ZTheme_Wandeng>(args.QueryInt("id"));
            return handler == null ? new DData("accepted", false, "reason", "activity_unavailable") : await handler.FenceAck(args);
        }
    }
}
