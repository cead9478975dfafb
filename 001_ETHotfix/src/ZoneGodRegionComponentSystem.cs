using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// God region handlers use IDs 9231 to 9245, plus 9329 for the guard command.
    /// </summary>
    public class CMD_G2CS_GODREGION_GET_TOP3 : AInnerCommand
    {
        public override ushort MsgID => 9231;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_GET_TOP3(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_GODREGION_GET_ALL : AInnerCommand
    {
        public override ushort MsgID => 9232;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_GET_ALL(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }

    public class CMD_G2CS_GODREGION_CHECK_BATTLE : AInnerCommand
    {
        public override ushort MsgID => 9233;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_CHECK_BATTLE(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }

    /// <summary>
    /// One-way. The sender is not told whether the battle existed or was removed.
    /// </summary>
    public class MSG_G2CS_GODREGION_REMOVE_BATTLE : AInnerMessage
    {
        public override ushort MsgID => 9234;

        protected override ETTask Process(DData args)
        {
            return ZoneGodRegionComponentSystem.MSG_G2CS_GODREGION_REMOVE_BATTLE(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
    
    /// <summary>
    /// Battle over is a command, so the caller gets the zone's result back. This differs from the
    /// remove-battle message above.
    /// </summary>
    public class CMD_G2CS_GODREGION_BATTLE_OVER: AInnerCommand
    {
        public override ushort MsgID => 9235;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_BATTLE_OVER(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }

    /// <summary>
    /// The class is named COURT_DATA but the call goes to the HOST_DATA system method. Senders must
    /// match the ID 9237, not the method name.
    /// </summary>
    public class CMD_CS2G_GODREGION_COURT_DATA: AInnerCommand
    {
        public override ushort MsgID => 9237;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_HOST_DATA(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
    
    /// <summary>
    /// Likewise, COURT_ME is served by HOST_ALL_DATA under ID 9238.
    /// </summary>
    public class CMD_CS2G_GODREGION_COURT_ME: AInnerCommand
    {
        public override ushort MsgID => 9238;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_HOST_ALL_DATA(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
    
    /// <summary>
    /// This command uses ID 9329, outside the 9231 to 9245 run of the rest of this file. A sender
    /// must use exactly 9329.
    /// </summary>
    public class CMD_CS2G_GODREGION_TO_GUARD: AInnerCommand
    {
        public override ushort MsgID => 9329;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_TO_GUARD(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
 
    /// <summary>
    /// The request handlers use IDs 9240 to 9245, declared out of numeric order. Keep each class
    /// paired with its ID when reordering.
    /// </summary>
    public class CMD_G2CS_GODREGION_REQUEST_GRAYER: AInnerCommand
    {
        public override ushort MsgID => 9241;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_REQUEST_GRAYER(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_GODREGION_HOST_REQUEST: AInnerCommand
    {
        public override ushort MsgID => 9240;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_HOST_REQUEST(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
    
    /// <summary>
    /// 9245 goes to HOST_REQUEST_SETING. The spelling must match the system method name as it
    /// stands.
    /// </summary>
    public class CMD_G2CS_GODREGION_HOST_REQUEST_SETING: AInnerCommand
    {
        public override ushort MsgID => 9245;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_HOST_REQUEST_SETING(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }


    public class CMD_G2CS_GODREGION_REQUEST_GRAYER_ARGEE: AInnerCommand
    {
        public override ushort MsgID => 9242;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_REQUEST_GRAYER_ARGEE(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_GODREGION_REQUEST_GRAYER_REFUES: AInnerCommand
    {
        public override ushort MsgID => 9243;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_REQUEST_GRAYER_REFUES(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
    
    /// <summary>
    /// 9244 is one command served by a single system method, so any per-request handling happens
    /// inside that method.
    /// </summary>
    public class CMD_G2CS_GODREGION_REQUEST_GRAYER_ARGEE_REFUES_ALL: AInnerCommand
    {
        public override ushort MsgID => 9244;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneGodRegionComponentSystem.CMD_G2CS_GODREGION_REQUEST_GRAYER_ARGEE_REFUES_ALL(SingleComponent<ZoneGodRegionComponent>.Instance, args);
        }
    }
}
