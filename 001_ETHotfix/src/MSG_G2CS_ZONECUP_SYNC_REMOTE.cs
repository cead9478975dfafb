/*
 * Passes the role data pushed by a game server to ZoneCupComponentSystem on the single
 * ZoneCupComponent; as a one-way message, nothing is returned to the sender.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 游戏服推送角色资料至跨服对战中心
    /// </summary>
    public class MSG_G2CS_ZONECUP_SYNC_REMOTE : AInnerMessage
    {
        /// <summary>
        /// 消息Id
        /// </summary>
        public override ushort MsgID => IMSGID.MSG_G2CS_ZONECUP_SYNC_REMOTE;

        protected override ETTask Process(DData args)
        {
            return ZoneCupComponentSystem.MSG_G2CS_ZONECUP_SYNC_REMOTE(SingleComponent<ZoneCupComponent>.Instance, args);
        }
    }
}
