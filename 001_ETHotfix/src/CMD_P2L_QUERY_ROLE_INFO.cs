/*
 * Passes the GM role-info query straight to LoginServerComponentSystem for the single
 * LoginServerComponent and returns its reply task.
 */
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// GM查询账号信息
	/// </summary>
	public class CMD_P2L_QUERY_ROLE_INFO : AInnerCommand
	{
		public override ushort MsgID => IMSGID.CMD_P2L_QUERY_ROLE_INFO;

		public override ETTask<DData> Handle(DData args)
		{
			return LoginServerComponentSystem.CMD_P2L_QUERY_ROLE_INFO(SingleComponent<LoginServerComponent>.Instance, args);
		}
	}
}
