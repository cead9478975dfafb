/*
 * Delegates the identity request to WandengLegionService.GetIdentity and returns its reply task
 * unchanged.
 */
using ETModel;

namespace ETHotfix
{
    public sealed class CMD_G2G_WANDENG_IDENTITY : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2G_WANDENG_IDENTITY;
        public override ETTask<DData> Handle(DData args) { return WandengLegionService.GetIdentity(args); }
    }
}
