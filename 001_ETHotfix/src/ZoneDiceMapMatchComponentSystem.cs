using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The only handler shown with logic of its own. It needs a player object rather than a zone
    /// component, so it awaits the load before replying.
    /// </summary>
    public class CMD_CS2G_ZONE_DICEMAP_MATCH_DATA: AInnerCommand
    {
        public override ushort MsgID => 16001;

        public override async ETTask<DData> Handle(DData args)
        {
            // guid arrives as a string and is converted by RadixHelper.UID before lookup. When
            // guid is absent, null is what gets converted.
            var askPlayer = await SingleComponent<PlayerComponent>.Instance.GetOrLoad(RadixHelper.UID(args.QueryString("guid", (string)null)));
            // The reply comes from the player's own dice map info, not from
            // ZoneDiceMapMatchComponent.
            return askPlayer.DiceMapInfo.ExportMatchData();
        }
    }

    /// <summary>
    /// Updating a player and finishing a match are messages with no reply. Getting and selecting a
    /// match are commands that reply.
    /// </summary>
    public class MSG_G2CS_ZONE_DICEMAP_UPDATE_PLAYER : AInnerMessage
    {
        public override ushort MsgID => 16002;

        protected override ETTask Process(DData args)
        {
            return ZoneDiceMapMatchComponentSystem.MSG_G2CS_ZONE_DICEMAP_UPDATE_PLAYER(SingleComponent<ZoneDiceMapMatchComponent>.Instance, args);
        }
    }

    public class CMD_G2CS_ZONE_DICEMAP_GET_MATCH : AInnerCommand
    {
        public override ushort MsgID => 16003;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDiceMapMatchComponentSystem.CMD_G2CS_ZONE_DICEMAP_GET_MATCH(SingleComponent<ZoneDiceMapMatchComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONE_DICEMAP_SELECT_MATCH : AInnerCommand
    {
        public override ushort MsgID => 16004;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDiceMapMatchComponentSystem.CMD_G2CS_ZONE_DICEMAP_SELECT_MATCH(SingleComponent<ZoneDiceMapMatchComponent>.Instance, args);
        }
    }

    public class MSG_G2CS_ZONE_DICEMAP_FINISH_MATCH : AInnerMessage
    {
        public override ushort MsgID => 16005;

        protected override ETTask Process(DData args)
        {
            return ZoneDiceMapMatchComponentSystem.MSG_G2CS_ZONE_DICEMAP_FINISH_MATCH(SingleComponent<ZoneDiceMapMatchComponent>.Instance, args);
        }
    }
}
