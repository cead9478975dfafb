/*
 * Runs the request through WebAdminSystem.Audit as SendMailRoleConfig. When AdminResult reports
 * failure and args carry a non-empty _tid, it deletes the AdminAuditLog with that Id before
 * returning the failed result.
 */
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// 批量发个人邮件:雷电游戏平台
	/// </summary>
	public class CMD_P2M_EMAIL_LEIDIAN : AInnerCommand
	{
		public override ushort MsgID => IMSGID.CMD_P2M_EMAIL_LEIDIAN;

		public override async ETTask<DData> Handle(DData args)
		{
			DData result = await WebAdminSystem.Audit(SingleComponent<WebAdminComponent>.Instance, "SendMailRoleConfig", args);
			if (!AdminResult.IsSuccess(result))
			{
				string? transactionId = args.QueryString("_tid");
				if (!string.IsNullOrEmpty(transactionId))
					await Mongo.Admin.DeleteAsync<AdminAuditLog>(v => v.Id == transactionId);
			}
			return result;
		}
	}
}
