/*
 * Awaits ZoneThemeTacticalTrialSystem's battle-start handling on the single ZoneThemeComponent
 * with the request args and returns whatever DData it produces.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 游戏服请求演武试炼战斗启动。
    /// </summary>
    public class CMD_G2CS_TACTICAL_TRIAL_BATTLE : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_TACTICAL_TRIAL_BATTLE;

        public override async ETTask<DData> Handle(DData args)
        {
            return await ZoneThemeTacticalTrialSystem.CMD_G2CS_TACTICAL_TRIAL_BATTLE(SingleComponent<ZoneThemeComponent>.Instance, args);
        }
    }
}
