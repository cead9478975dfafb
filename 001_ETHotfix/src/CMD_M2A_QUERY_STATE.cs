/*
 * Answers a state query from ServerStateComponentSystem.CMD_QUERY_STATE on the single
 * ServerStateComponent; the incoming args are not read at all.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 服务器状态查询
    /// </summary>
    public class CMD_M2A_QUERY_STATE : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_M2A_QUERY_STATE;

        public override ETTask<DData> Handle(DData args)
        {
            return ServerStateComponentSystem.CMD_QUERY_STATE(SingleComponent<ServerStateComponent>.Instance);
        }
    }
}
