/*
 * Awaits ZoneThemeTacticalTrialSystem's daily settlement on the single ZoneThemeComponent with the
 * request args and returns the DData it produces unchanged.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 游戏服请求演武试炼每日战绩结算。
    /// </summary>
    public class CMD_G2CS_TACTICAL_TRIAL_DAILY : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_TACTICAL_TRIAL_DAILY;

        public override async ETTask<DData> Handle(DData args)
        {
            return await ZoneThemeTacticalTrialSystem.CMD_G2CS_TACTICAL_TRIAL_DAILY(SingleComponent<ZoneThemeComponent>.Instance, args);
        }
    }
}
