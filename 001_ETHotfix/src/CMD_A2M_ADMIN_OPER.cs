/*
 * Handles the admin-operation command by passing its cmd string and args data to
 * WebAdminSystem.Request on the single WebAdminComponent and returning that reply.
 */
using ETModel;

namespace ETHotfix
{
    public class CMD_A2M_ADMIN_OPER : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_A2M_ADMIN_OPER;

        public override ETTask<DData> Handle(DData args)
        {
            return WebAdminSystem.Request(SingleComponent<WebAdminComponent>.Instance, args.QueryString("cmd"), args.QueryData("args"));
        }
    }
}
