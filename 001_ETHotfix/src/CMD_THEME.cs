using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// 活动奖励: claims row no of activity id.
	/// </summary>
	public class CMD_THEME_BONUS : RoleCommand
	{
		public override ushort GetMsgID()
		{
			return 1860;
		}

		public override async ETTask<DData> ProcessCommand(Role role, DData args)
		{
			var handler = ThemeComponent.Instance?.GetHandler<Theme_Expired>(args.QueryInt("id"));
			if (handler == null) return ResponseUtil.CommonError(Localize.Data_Error);
			return Reply(role, handler.DoBonus(role, args.QueryInt("no")));
		}

		/// <summary>
		/// Success with what the role was given, or the handler's error key.
		/// </summary>
		public static DData Reply(Role role, string err)
		{
			if (err != null) return ResponseUtil.CommonError(err);
			DData reply = ResponseUtil.Success;
			reply.SetData("bonus", role.ExportBonus());
			return reply;
		}
	}

	/// <summary>
	/// 活动任务奖励: claims task of activity id.
	/// </summary>
	public class CMD_THEME_BONUS_TASK : RoleCommand
	{
		public override ushort GetMsgID()
		{
			return 1861;
		}

		public override async ETTask<DData> ProcessCommand(Role role, DData args)
		{
			var handler = ThemeComponent.Instance?.GetHandler<Theme_Expired>(args.QueryInt("id"));
			if (handler == null) return ResponseUtil.CommonError(Localize.Data_Error);
			return CMD_THEME_BONUS.Reply(role, handler.DoBonusTask(role, args.QueryInt("task")));
		}
	}

	/// <summary>
	/// 活动商店: buys num (default 1) of row no of activity id.
	/// </summary>
	public class CMD_THEME_SHOP : RoleCommand
	{
		public override ushort GetMsgID()
		{
			return 1862;
		}

		public override async ETTask<DData> ProcessCommand(Role role, DData args)
		{
			var handler = ThemeComponent.Instance?.GetHandler<Theme_HomoTask>(args.QueryInt("id"));
			if (handler == null) return ResponseUtil.CommonError(Localize.Data_Error);
			return CMD_THEME_BONUS.Reply(role, handler.DoShop(role, args.QueryInt("no"), args.QueryInt("num", 1)));
		}
	}
}
