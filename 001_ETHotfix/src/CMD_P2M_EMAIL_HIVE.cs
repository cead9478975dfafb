/*
 * Runs the request through WebAdminSystem.Audit under the SendMailRoleAttach operation name and
 * returns the audit result unchanged.
 */
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// 批量发个人邮件:Hive管理系统
	/// </summary>
	public class CMD_P2M_EMAIL_HIVE : AInnerCommand
	{
		public override ushort MsgID => IMSGID.CMD_P2M_EMAIL_HIVE;

		public override async ETTask<DData> Handle(DData args)
		{
			return await WebAdminSystem.Audit(SingleComponent<WebAdminComponent>.Instance, "SendMailRoleAttach", args);
		}
	}
}
