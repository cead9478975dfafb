/*
 * Forwards the figure query, args unchanged, to AreaFigureComponentSystem on the single
 * AreaFigureComponent and returns its reply task.
 */
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// 请求查询人物属性
	/// </summary>
	public class CMD_G2AS_QUERY_FIGURES : AInnerCommand
	{
		public override ushort MsgID => IMSGID.CMD_G2AS_QUERY_FIGURES;

		public override ETTask<DData> Handle(DData args)
		{
			return AreaFigureComponentSystem.CMD_G2AS_QUERY_FIGURES(SingleComponent<AreaFigureComponent>.Instance, args);
		}
	}
}
