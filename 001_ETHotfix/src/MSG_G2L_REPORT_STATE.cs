/*
 * Hands the online-count report to LoginServerComponentSystem on the single LoginServerComponent
 * and returns only a completion task.
 */
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// 服务器上报玩家在线数
	/// </summary>
	public class MSG_G2L_REPORT_STATE : AInnerMessage
	{
		public override ushort MsgID => IMSGID.MSG_G2L_REPORT_STATE;

		protected override ETTask Process(DData args)
		{
			return LoginServerComponentSystem.MSG_G2L_REPORT_STATE(SingleComponent<LoginServerComponent>.Instance, args);
		}
	}
}
