using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Join, mate and battle-over are commands and reply to the caller. Removing a battle is a
    /// message and does not.
    /// </summary>
    public class CMD_G2CS_ZONEDAN_JOIN: AInnerCommand
    {
        public override ushort MsgID => 9201;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDanComponentSystem.CMD_G2CS_ZONEDAN_JOIN(SingleComponent<ZoneDanComponent>.Instance, args);
        }
    }
    public class CMD_G2CS_ZONEDAN_MATE: AInnerCommand
    {
        public override ushort MsgID => 9202;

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
        public override ushort MsgID => 9203;

        protected override ETTask Process(DData args)
        {
            return ZoneDanComponentSystem.MSG_G2CS_ZONEDAN_REMOVE_BATTLE(SingleComponent<ZoneDanComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONEDAN_BATTLE_OVER: AInnerCommand
    {
        public override ushort MsgID => 9204;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDanComponentSystem.CMD_G2CS_ZONEDAN_BATTLE_OVER(SingleComponent<ZoneDanComponent>.Instance, args);
        }
    }
}
