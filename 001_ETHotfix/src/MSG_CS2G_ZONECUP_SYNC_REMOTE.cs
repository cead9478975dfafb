/*
 * Passes the remote-sync push from the battle center, args unchanged, to CupMatchSystem on the
 * single CupMatchComponent; as a one-way message, it returns no reply data.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 对战中心给游戏服推送胜率计算相关资料，由于游戏服账号登陆时已经创建了客户端，
    /// 相当于入口服，所以将账号信息推送到登陆服
    /// </summary>
    public class MSG_CS2G_ZONECUP_SYNC_REMOTE : AInnerMessage
    {
        /// <summary>
        /// 消息Id
        /// </summary>
        public override ushort MsgID => IMSGID.MSG_CS2G_ZONECUP_SYNC_REMOTE;

        protected override ETTask Process(DData args)
        {
            return CupMatchSystem.MSG_CS2G_ZONECUP_SYNC_REMOTE(SingleComponent<CupMatchComponent>.Instance, args);
        }
    }
}
