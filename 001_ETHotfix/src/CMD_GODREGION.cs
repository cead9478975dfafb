/*
 * Routes four request IDs (8008, 8009, 8010 and 8012) to static methods on CastlePeakSystem. Each
 * command passes the shared CastlePeakComponent singleton, the role and the raw request data. The
 * classes keep no state of their own. They return the forwarded task without awaiting it, so
 * results and failures come straight from CastlePeakSystem.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 获取获取区域信息
    /// </summary>
    public class CMD_GODREGION_GET_ALL : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 8008;
        }

        public override ETTask<DData> ProcessCommand(Role role, DData args)
        {
            return CastlePeakSystem.CMD_GODREGION_GET_ALL(SingleComponent<CastlePeakComponent>.Instance, role, args);
        }
    }

    /// <summary>
    /// 拉敌方随机
    /// </summary>
    public class CMD_GODREGION_LOAD_ENEMY : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 8009;
        }

        public override ETTask<DData> ProcessCommand(Role role, DData args)
        {
            return CastlePeakSystem.CMD_GODREGION_LOAD_ENEMY(SingleComponent<CastlePeakComponent>.Instance, role, args);
        }
    }


    /// <summary>
    /// 战斗结算
    /// </summary>
    public class CMD_GODREGION_BATTLE_SETTLE : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 8010;
        }

        public override ETTask<DData> ProcessCommand(Role role, DData args)
        {
            return CastlePeakSystem.CMD_GODREGION_BATTLE_SETTLE(SingleComponent<CastlePeakComponent>.Instance, role, args);
        }
    }



    /// <summary>
    /// This class has no CMD_ prefix and no summary, unlike the others. It still registers ID 8012
    /// and forwards to CastlePeakSystem.CMD_GODREGION_HOST_DATA in the same way.
    /// </summary>
    public class GODREGION_HOST_DATA : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 8012;
        }

        public override ETTask<DData> ProcessCommand(Role role, DData args)
        {
            return CastlePeakSystem.CMD_GODREGION_HOST_DATA(SingleComponent<CastlePeakComponent>.Instance, role, args);
        }
    }
}
