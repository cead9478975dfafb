/*
 * Delegates the game-to-game confirm command to WandengLegionService.Confirm and returns its reply
 * task unchanged.
 */
using ETModel;

namespace ETHotfix
{
    public sealed class CMD_G2G_WANDENG_CONFIRM : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2G_WANDENG_CONFIRM;
        public override ETTask<DData> Handle(DData args) { return WandengLegionService.Confirm(args); }
    }
}
