/*
 * Awaits ZoneThemeTacticalTrialSystem's status query on the single ZoneThemeComponent with the
 * request args and returns the resulting DData to the game server.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 游戏服查询演武试炼状态。
    /// </summary>
    public class CMD_G2CS_TACTICAL_TRIAL_INFO : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_TACTICAL_TRIAL_INFO;

        public override async ETTask<DData> Handle(DData args)
        {
            return await ZoneThemeTacticalTrialSystem.CMD_G2CS_TACTICAL_TRIAL_INFO(SingleComponent<ZoneThemeComponent>.Instance, args);
        }
    }
}
