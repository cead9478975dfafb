/*
 * Routes zodiac upgrade (1751), reset (1752) and stele upgrade (1753) to the methods of the same
 * names on the ZodiacHelper singleton, passing the player and the request data. These handlers
 * await the forwarded call inside an async method and return its result. The other forwarding
 * commands return the task directly instead.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 升级
    /// </summary>
    public class CMD_ZODIAC_UPGRADE : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 1751;
        }

        public override async ETTask<DData> ProcessCommand(Player player, DData args)
        {
            return await SingleComponent<ZodiacHelper>.Instance.CMD_ZODIAC_UPGRADE(player, args);
        }
    }
    /// <summary>
    /// 重置
    /// </summary>
    public class CMD_ZODIAC_RESET : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 1752;
        }

        public override async ETTask<DData> ProcessCommand(Player player, DData args)
        {
            return await SingleComponent<ZodiacHelper>.Instance.CMD_ZODIAC_RESET(player, args);
        }
    }
    /// <summary>
    /// 圣碑升级
    /// </summary>
    public class CMD_ZODIAC_STELE_UPGRADE : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 1753;
        }

        public override async ETTask<DData> ProcessCommand(Player player, DData args)
        {
            return await SingleComponent<ZodiacHelper>.Instance.CMD_ZODIAC_STELE_UPGRADE(player, args);
        }
    }
}
