/*
 * Awaits ZoneThemeTacticalTrialSystem's candidate-list query on the single ZoneThemeComponent,
 * passing args through, and returns the DData it builds unchanged.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 游戏服查询演武试炼敌方候选列表。
    /// </summary>
    public class CMD_G2CS_TACTICAL_TRIAL_LIST : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_TACTICAL_TRIAL_LIST;

        public override async ETTask<DData> Handle(DData args)
        {
            return await ZoneThemeTacticalTrialSystem.CMD_G2CS_TACTICAL_TRIAL_LIST(SingleComponent<ZoneThemeComponent>.Instance, args);
        }
    }
}
