/*
 * Sends a game server's refresh-latest-figures request to AreaFigureComponentSystem on the single
 * AreaFigureComponent, which does the load and refresh, and returns its reply.
 */
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// 请求查询人物属性，确保人物属性是最新的，过程就是先加载，如果属性不是最新版本，则刷新再加载
	/// </summary>
	public class CMD_G2AS_REFRESH_LATEST_FIGURES : AInnerCommand
	{
		public override ushort MsgID => IMSGID.CMD_G2AS_REFRESH_LATEST_FIGURES;

		public override ETTask<DData> Handle(DData args)
		{
			return AreaFigureComponentSystem.CMD_G2AS_REFRESH_LATEST_FIGURES(SingleComponent<AreaFigureComponent>.Instance, args);
		}
	}
}
