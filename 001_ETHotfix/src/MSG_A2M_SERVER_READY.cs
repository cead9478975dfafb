/*
 * Passes the admin server-ready notice to ServerStateComponentSystem on the single
 * ServerStateComponent; the returned task carries no reply data.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Admin服务器状态
    /// </summary>
    public class MSG_A2M_SERVER_READY : AInnerMessage
    {
        public override ushort MsgID => IMSGID.MSG_A2M_SERVER_READY;

		protected override ETTask Process(DData args)
        {
            return ServerStateComponentSystem.MSG_A2M_SERVER_READY(SingleComponent<ServerStateComponent>.Instance, args);
        }
    }
}
