/*
 * Routes the refresh-latest-figures request between area servers to AreaFigureComponentSystem on
 * the single AreaFigureComponent, where the loading, version check and refresh all happen.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 请求确保人物属性是最新的，过程就是先加载，如果redis和mongo不是最新版本，则刷新再加载
    /// </summary>
    public class CMD_AS2AS_REFRESH_LATEST_FIGURES : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_AS2AS_REFRESH_LATEST_FIGURES;

        public override ETTask<DData> Handle(DData args)
        {
            return AreaFigureComponentSystem.CMD_AS2AS_REFRESH_LATEST_FIGURES(SingleComponent<AreaFigureComponent>.Instance, args);
        }
    }
}
