/*
 * Unpacks account, dist and role from args and asks LoginServerComponentSystem to bind that role
 * on the single LoginServerComponent.
 */
using ETModel;

namespace ETHotfix
{
	public class CMD_G2L_BIND_ROLE : AInnerCommand
	{
		public override ushort MsgID => IMSGID.CMD_G2L_BIND_ROLE;

		public override ETTask<DData> Handle(DData args)
		{
			return LoginServerComponentSystem.CMD_G2L_BIND_ROLE(SingleComponent<LoginServerComponent>.Instance, args.QueryString("account"), args.QueryInt("dist"), args.QueryString("role"));
		}
	}
}
