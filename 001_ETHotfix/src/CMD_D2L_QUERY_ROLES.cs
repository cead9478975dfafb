/*
 * Passes the role-count query straight to LoginServerComponentSystem for the single
 * LoginServerComponent and returns its reply task unchanged.
 */
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// 账号中心查询账号已经绑定的角色数量
	/// </summary>
	public class CMD_D2L_QUERY_ROLES : AInnerCommand
	{
		public override ushort MsgID => IMSGID.CMD_D2L_QUERY_ROLES;

		public override ETTask<DData> Handle(DData args)
		{
			return LoginServerComponentSystem.CMD_D2L_QUERY_ROLES(SingleComponent<LoginServerComponent>.Instance, args);
		}
	}
}
