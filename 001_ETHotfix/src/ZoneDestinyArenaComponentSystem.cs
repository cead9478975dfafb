using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// These handlers share the 172xx ID block with the arena cup handlers. A new ID must be
    /// checked against both sets to avoid a collision.
    /// </summary>
    public class CMD_G2CS_ZONE_DESTINYARENA_BATTLE_LIST: AInnerCommand
    {
        public override ushort MsgID => 17201;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_BATTLE_LIST(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }

    public class CMD_G2CS_ZONE_DESTINYARENA_BATTLE_INFO: AInnerCommand
    {
        public override ushort MsgID => 17202;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_BATTLE_INFO(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }

    public class CMD_G2CS_ZONE_DESTINYARENA_BATTLE_CHECK: AInnerCommand
    {
        public override ushort MsgID => 17203;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_BATTLE_CHECK(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }

    /// <summary>
    /// Balance is a command, so the caller waits for the zone's reply before continuing.
    /// </summary>
    public class CMD_G2CS_ZONE_DESTINYARENA_BATTLE_BALANCE: AInnerCommand
    {
        public override ushort MsgID => 17204;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_BATTLE_BALANCE(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }

    /// <summary>
    /// Sweep uses 17217, between the cup rank ID 17216 and this file's rank ID 17218. Keep it that
    /// way when adding IDs.
    /// </summary>
    public class CMD_G2CS_ZONE_DESTINYARENA_SWEEP: AInnerCommand
    {
        public override ushort MsgID => 17217;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_SWEEP(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONE_DESTINYARENA_RANK: AInnerCommand
    {
        public override ushort MsgID => 17218;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_RANK(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }
    
    /// <summary>
    /// 17222 is declared before 17219 to 17221. The ID, not the position in the file, decides
    /// routing.
    /// </summary>
    public class CMD_G2CS_ZONE_DESTINYARENA_BALANCE_TOP: AInnerCommand
    {
        public override ushort MsgID => 17222;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_BALANCE_TOP(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }
    
    /// <summary>
    /// Season vote list and cup top-3 are served by ZoneDestinyArenaComponent, not the cup
    /// component, even though they concern cup results.
    /// </summary>
    public class CMD_G2CS_ZONE_DESTINYARENA_SEASON_VOTE_LIST: AInnerCommand
    {
        public override ushort MsgID => 17219;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_SEASON_VOTE_LIST(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONE_DESTINYARENA_CUP_TOP3: AInnerCommand
    {
        public override ushort MsgID => 17220;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_CUP_TOP3(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }
    
    /// <summary>
    /// Returns whatever player info the arena system holds, with args passed through unchanged.
    /// </summary>
    public class CMD_G2CS_ZONE_DESTINYARENA_GET_PLAYER_INFO: AInnerCommand
    {
        public override ushort MsgID => 17221;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDestinyArenaComponentSystem.CMD_G2CS_ZONE_DESTINYARENA_GET_PLAYER_INFO(SingleComponent<ZoneDestinyArenaComponent>.Instance, args);
        }
    }
}
