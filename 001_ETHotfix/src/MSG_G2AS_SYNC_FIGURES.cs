/*
 * Hands the figure sync pushed by a game server to AreaFigureComponentSystem on the single
 * AreaFigureComponent, returning only a completion task.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 推送属性同步
    /// </summary>
    public class MSG_G2AS_SYNC_FIGURES : AInnerMessage
    {
        public override ushort MsgID => IMSGID.MSG_G2AS_SYNC_FIGURES;

		protected override ETTask Process(DData args)
		{
			return AreaFigureComponentSystem.MSG_G2AS_SYNC_FIGURES(SingleComponent<AreaFigureComponent>.Instance, args);
		}
	}
}
