/*
 * Hands the cup reset notice from the battle center to CupMatchSystem on the single
 * CupMatchComponent, which does the reset ordering; no reply data is returned.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 对战中心重置通知，对战中心的开启时间必须在游戏服之前，会等到协服重置完成后才重置游戏服
    /// </summary>
    public class MSG_CS2G_ZONECUP_RESET : AInnerMessage
    {
        /// <summary>
        /// 消息Id
        /// </summary>
        public override ushort MsgID => IMSGID.MSG_CS2G_ZONECUP_RESET;

        protected override ETTask Process(DData args)
        {
            return CupMatchSystem.MSG_CS2G_ZONECUP_RESET(SingleComponent<CupMatchComponent>.Instance, args);
        }
    }
}
