/*
 * Awaits ZoneThemeTacticalTrialSystem's battle-result settlement on the single ZoneThemeComponent
 * with the incoming args and returns the resulting DData unchanged.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 游戏服提交演武试炼战斗结算。
    /// </summary>
    public class CMD_G2CS_TACTICAL_TRIAL_RESULT : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_TACTICAL_TRIAL_RESULT;

        public override async ETTask<DData> Handle(DData args)
        {
            return await ZoneThemeTacticalTrialSystem.CMD_G2CS_TACTICAL_TRIAL_RESULT(SingleComponent<ZoneThemeComponent>.Instance, args);
        }
    }
}
