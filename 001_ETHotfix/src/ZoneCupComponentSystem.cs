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
        public override ushort MsgID => 9213;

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
        public override ushort MsgID => 9214;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneCupComponentSystem.CMD_G2CS_ZONECUP_VOTE_LIST(SingleComponent<ZoneCupComponent>.Instance, args);
        }
    }

    public class CMD_G2CS_ZONECUP_VOTE_MATCH: AInnerCommand
    {
        public override ushort MsgID => 9215;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneCupComponentSystem.CMD_G2CS_ZONECUP_VOTE_MATCH(SingleComponent<ZoneCupComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONECUP_MY_MATCH: AInnerCommand
    {
        public override ushort MsgID => 9219;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneCupComponentSystem.CMD_G2CS_ZONECUP_MY_MATCH(SingleComponent<ZoneCupComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONECUP_UPDATE_TEAM: AInnerCommand
    {
        public override ushort MsgID => 9220;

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
        public override ushort MsgID => 9217;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneCupComponentSystem.CMD_G2CS_ZONECUP_LOAD_GROUPS(SingleComponent<ZoneCupComponent>.Instance, args);
        }
    }
    public class CMD_G2CS_ZONECUP_LOAD_MATCH: AInnerCommand
    {
        public override ushort MsgID => 9218;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneCupComponentSystem.CMD_G2CS_ZONECUP_LOAD_MATCH(SingleComponent<ZoneCupComponent>.Instance, args);
        }
    }
    public class CMD_G2CS_ZONECUP_DAN_RANK: AInnerCommand
    {
        public override ushort MsgID => 9222;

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
        public override ushort MsgID => 9216;
        protected override ETTask<DData> Process(Role role, string me, DData args)
        {
            return CupMatchSystem.CMD_CS2G_ZONECUP_VOTE(SingleComponent<CupMatchComponent>.Instance, role, me, args);
        }
    }
}
