/*
 * Delegates the fence command entirely to WandengGameBridge.Fence and returns its reply task
 * unchanged.
 */
using ETModel;

namespace ETHotfix
{
    public sealed class CMD_CS2G_WANDENG_FENCE : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_CS2G_WANDENG_FENCE;
        public override ETTask<DData> Handle(DData args) { return WandengGameBridge.Fence(args); }
    }
}
