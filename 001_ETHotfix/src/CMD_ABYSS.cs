/*
 * Routes five abyss role commands to the matching method on the player's AbyssInfo. Each command
 * has a fixed message id from 8870 to 8874. Each handler passes the player and the request data
 * straight through and returns that method's task unchanged. The classes keep no state and do no
 * checks of their own, so every rule about argument shape or call order rests with the AbyssInfo
 * methods.
 */
using ETModel;

namespace ETHotfix
{
    public class CMD_ABYSS_INIT : RoleCommand
    {
        public override ushort GetMsgID() { return 8870; }
        public override ETTask<DData> ProcessCommand(Player player, DData args)
        {
            return player.AbyssInfo.CMD_ABYSS_INIT(player, args);
        }
    }
    public class CMD_ABYSS_START : RoleCommand
    {
        public override ushort GetMsgID() { return 8871; }
        public override ETTask<DData> ProcessCommand(Player player, DData args)
        {
            return player.AbyssInfo.CMD_ABYSS_START(player, args);
        }
    }
    public class CMD_ABYSS_JUMP : RoleCommand
    {
        public override ushort GetMsgID() { return 8872; }
        public override ETTask<DData> ProcessCommand(Player player, DData args)
        {
            return player.AbyssInfo.CMD_ABYSS_JUMP(player, args);
        }
    }
    public class CMD_ABYSS_BALANCE : RoleCommand
    {
        public override ushort GetMsgID() { return 8873; }
        public override ETTask<DData> ProcessCommand(Player player, DData args)
        {
            return player.AbyssInfo.CMD_ABYSS_BALANCE(player, args);
        }
    }
    public class CMD_ABYSS_LEVELBOX : RoleCommand
    {
        public override ushort GetMsgID() { return 8874; }
        public override ETTask<DData> ProcessCommand(Player player, DData args)
        {
            return player.AbyssInfo.CMD_ABYSS_LEVELBOX(player, args);
        }
    }
}
