/*
 * Hands the figures-dirty notice to AreaFigureComponentSystem on the single AreaFigureComponent;
 * as a one-way message, it returns no data.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 推送属性改变
    /// </summary>
    public class MSG_AS2AS_FIGURES_DIRTY : AInnerMessage
    {
        public override ushort MsgID => IMSGID.MSG_AS2AS_FIGURES_DIRTY;

		protected override ETTask Process(DData args)
		{
			return AreaFigureComponentSystem.MSG_AS2AS_FIGURES_DIRTY(SingleComponent<AreaFigureComponent>.Instance, args);
		}
	}
}
