/*
 * Forwards the load-figures request between area servers, args unchanged, to
 * AreaFigureComponentSystem on the single AreaFigureComponent and returns its reply task directly.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 请求加载人物属性
    /// </summary>
    public class CMD_AS2AS_LOAD_FIGURES : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_AS2AS_LOAD_FIGURES;

        public override ETTask<DData> Handle(DData args)
        {
            return AreaFigureComponentSystem.CMD_AS2AS_LOAD_FIGURES(SingleComponent<AreaFigureComponent>.Instance, args);
        }
    }
}
