/*
 * Awaits ZoneThemeTacticalTrialSystem's match request handling on the single ZoneThemeComponent
 * with the incoming args and returns the resulting DData unchanged.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 游戏服申请演武试炼匹配。
    /// </summary>
    public class CMD_G2CS_TACTICAL_TRIAL_MATCH : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_TACTICAL_TRIAL_MATCH;

        public override async ETTask<DData> Handle(DData args)
        {
            return await ZoneThemeTacticalTrialSystem.CMD_G2CS_TACTICAL_TRIAL_MATCH(SingleComponent<ZoneThemeComponent>.Instance, args);
        }
    }
}
