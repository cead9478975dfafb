/*
 * Awaits ZoneThemeTacticalTrialSystem's target-reward settlement on the single ZoneThemeComponent
 * with the incoming args and returns the DData it produces unchanged.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 游戏服请求演武试炼目标奖励结算。
    /// </summary>
    public class CMD_G2CS_TACTICAL_TRIAL_TARGET : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_TACTICAL_TRIAL_TARGET;

        public override async ETTask<DData> Handle(DData args)
        {
            return await ZoneThemeTacticalTrialSystem.CMD_G2CS_TACTICAL_TRIAL_TARGET(SingleComponent<ZoneThemeComponent>.Instance, args);
        }
    }
}
