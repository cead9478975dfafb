using ETModel;

namespace ETHotfix
{
    public class CMD_WILDROAR_JOIN : LegionCommand
    {
        public override ushort GetMsgID()
        {
            return 9150;
        }

        public override ETTask<DData> ProcessCommand(Role role, DData args)
        {
            SingleComponent<WildRoarComponent> comp = SingleComponent<WildRoarComponent>.Instance;
            return WildRoarComponentSystem.CMD_WILDROAR_JOIN(comp, role, args);
        }
    }

    public class CMD_WILDROAR_GAME_DATA : LegionCommand
    {
        public override ushort GetMsgID()
        {
            return 9151;
        }


        public override ETTask<DData> ProcessCommand(Role role, DData args)
        {
            SingleComponent<WildRoarComponent> comp = SingleComponent<WildRoarComponent>.Instance;
            return WildRoarComponentSystem.CMD_WILDROAR_GAME_DATA(comp, role, args);
        }
    }

    public class CMD_WILDROAR_GIT_STAGE : LegionCommand
    {
        public override ushort GetMsgID()
        {
            return 9152;
        }


        public override ETTask<DData> ProcessCommand(Role role, DData args)
        {
            SingleComponent<WildRoarComponent> comp = SingleComponent<WildRoarComponent>.Instance;
            return WildRoarComponentSystem.CMD_WILDROAR_GIT_STAGE(comp, role, args);
        }


    }

    public class CMD_WILDROAR_USE_ITEM : LegionCommand
    {
        public override ushort GetMsgID()
        {
            return 9153;
        }

        public override ETTask<DData> ProcessCommand(Role role, DData args)
        {
            SingleComponent<WildRoarComponent> comp = SingleComponent<WildRoarComponent>.Instance;
            return WildRoarComponentSystem.CMD_WILDROAR_USE_ITEM(comp, role, args);
        }
    }

    public class CMD_WILDROAR_BUY_ITEM : LegionCommand
    {
        public override ushort GetMsgID()
        {
            return 9154;
        }

        public override ETTask<DData> ProcessCommand(Role role, DData args)
        {
            SingleComponent<WildRoarComponent> comp = SingleComponent<WildRoarComponent>.Instance;
            return WildRoarComponentSystem.CMD_WILDROAR_BUY_ITEM(comp,role, args);
        }


    }
}
