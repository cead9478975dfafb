/*
 * Awaits AdminSystem.Handle on the args and discards its reply, because a one-way message returns
 * no data.
 */
using ETModel;

namespace ETHotfix
{
	public class MSG_M2A_ADMIN_OPER : AInnerMessage
	{
		public override ushort MsgID => IMSGID.MSG_M2A_ADMIN_OPER;

		protected override async ETTask Process(DData args)
		{
			await AdminSystem.Handle(SingleComponent<AdminComponent>.Instance, args);
		}
	}
}
