/*
 * Passes the login request from the account center straight to LoginServerComponentSystem for the
 * single LoginServerComponent and returns its reply task.
 */
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// 账号中心请求登录某个账号
	/// </summary>
	public class CMD_D2L_LOGIN_USER : AInnerCommand
	{
		public override ushort MsgID => IMSGID.CMD_D2L_LOGIN_USER;

		public override ETTask<DData> Handle(DData args)
		{
			return LoginServerComponentSystem.CMD_D2L_LOGIN_USER(SingleComponent<LoginServerComponent>.Instance, args);
		}
	}
}
