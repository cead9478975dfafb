/*
 * Passes the whitelist load request and its args straight to WhiteListSystem for the single
 * WhiteListComponent and returns its reply task.
 */
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// Admin运维端通知加载白名单
	/// </summary>
	public class CMD_A2M_LOAD_WHITELIST : AInnerCommand
	{
		public override ushort MsgID => IMSGID.CMD_A2M_LOAD_WHITELIST;

		public override ETTask<DData> Handle(DData args)
		{
			return WhiteListSystem.CMD_A2M_LOAD_WHITELIST(SingleComponent<WhiteListComponent>.Instance, args);
		}
	}
}
