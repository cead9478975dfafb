/*
 * Passes the whole args object to AdminSystem.Handle on the single AdminComponent and returns its
 * reply task, so the caller receives the operation result.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Admin运维端请求web后台执行操作
    /// </summary>
    public class CMD_M2A_ADMIN_OPER : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_M2A_ADMIN_OPER;

        public override ETTask<DData> Handle(DData args)
        {
            return AdminSystem.Handle(SingleComponent<AdminComponent>.Instance, args);
        }
    }
}
