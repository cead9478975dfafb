/*
 * Awaits ZoneThemeTacticalTrialSystem's cancel handling on the single ZoneThemeComponent, passing
 * the request args through, and returns the resulting DData unchanged.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 游戏服取消演武试炼匹配。
    /// </summary>
    public class CMD_G2CS_TACTICAL_TRIAL_CANCEL : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_TACTICAL_TRIAL_CANCEL;

        public override async ETTask<DData> Handle(DData args)
        {
            return await ZoneThemeTacticalTrialSystem.CMD_G2CS_TACTICAL_TRIAL_CANCEL(SingleComponent<ZoneThemeComponent>.Instance, args);
        }
    }
}
