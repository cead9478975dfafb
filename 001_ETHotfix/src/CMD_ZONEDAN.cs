/*
 * Routes the cross-server ladder requests, IDs 8200 to 8204, to CupMatchSystem using the same
 * CupMatchComponent singleton as the CMD_ZONECUP commands. Joining, cheering and the two reward
 * claims pass the role and request data through, and each returns the forwarded task directly.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 跨服天梯 报名
    /// </summary>
    public class CMD_ZONEDAN_JOIN : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 8200;
        }

        public override ETTask<DData> ProcessCommand(Role role, DData args)
        {
            // Join passes false as a fourth argument. The value is fixed for this command and is
            // not taken from the request.
            return CupMatchSystem.CMD_ZONEDAN_JOIN(SingleComponent<CupMatchComponent>.Instance, role, args, false);
        }
    }
    /// <summary>
    /// 跨服天梯 拉取匹配
    /// </summary>
    public class CMD_ZONEDAN_MATE : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 8201;
        }
        public override ETTask<DData> ProcessCommand(Role role, DData args)
        {
            // Matching takes only the component and the role. The request data is dropped, so
            // nothing the client sends affects the result.
            return CupMatchSystem.CMD_ZONEDAN_MATE(SingleComponent<CupMatchComponent>.Instance, role);
        }
    }
    /// <summary>
    /// 跨服天梯 助威
    /// </summary>
    public class CMD_ZONEDAN_WORSHIP : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 8202;
        }
        public override ETTask<DData> ProcessCommand(Role role, DData args)
        {
            return CupMatchSystem.CMD_ZONEDAN_WORSHIP(SingleComponent<CupMatchComponent>.Instance, role, args);
        }
    }
    /// <summary>
    /// 跨服天梯 每日奖励
    /// </summary>
    public class CMD_ZONEDAN_DAILY_REWARD : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 8203;
        }
        public override ETTask<DData> ProcessCommand(Role role, DData args)
        {
            return CupMatchSystem.CMD_ZONEDAN_DAILY_REWARD(SingleComponent<CupMatchComponent>.Instance, role, args);
        }
    }
    /// <summary>
    /// 跨服天梯 到达奖励
    /// </summary>
    public class CMD_ZONEDAN_REACH_REWARD : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 8204;
        }
        public override ETTask<DData> ProcessCommand(Role role, DData args)
        {
            return CupMatchSystem.CMD_ZONEDAN_REACH_REWARD(SingleComponent<CupMatchComponent>.Instance, role, args);
        }
    }
}
