/*
 * Passes the login server-ready notice to ServerStateComponentSystem on the single
 * ServerStateComponent; no reply data is returned.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 登录服务器状态
    /// </summary>
    public class MSG_L2G_SERVER_READY : AInnerMessage
    {
        public override ushort MsgID => IMSGID.MSG_L2G_SERVER_READY;

		protected override ETTask Process(DData args)
        {
            return ServerStateComponentSystem.MSG_L2G_SERVER_READY(SingleComponent<ServerStateComponent>.Instance, args);
        }
    }
}
