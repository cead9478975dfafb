/*
 * Reads account, dist and guid from args and passes them to LoginServerComponentSystem.GMRegister
 * on the single LoginServerComponent, returning its reply task.
 */
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// GM系统写入注册角色数量
	/// </summary>
	public class CMD_G2L_GM_REGISTER : AInnerCommand
	{
		public override ushort MsgID => IMSGID.CMD_G2L_GM_REGISTER;

		public override ETTask<DData> Handle(DData args)
		{
			return LoginServerComponentSystem.GMRegister(SingleComponent<LoginServerComponent>.Instance, args.QueryString("account"), args.QueryInt("dist"), args.QueryString("guid"));
		}
	}
}
