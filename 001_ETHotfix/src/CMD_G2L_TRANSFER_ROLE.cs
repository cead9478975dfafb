/*
 * Reads account, target, dist and role from args, in that order, and hands them to
 * LoginServerComponentSystem's transfer handler on the single LoginServerComponent.
 */
using ETModel;

namespace ETHotfix
{
    public class CMD_G2L_TRANSFER_ROLE : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2L_TRANSFER_ROLE;

        public override ETTask<DData> Handle(DData args)
        {
            return LoginServerComponentSystem.CMD_G2L_TRANSFER_ROLE(SingleComponent<LoginServerComponent>.Instance, args.QueryString("account"), args.QueryString("target"), args.QueryInt("dist"), args.QueryString("role"));
        }
    }
}
