/*
 * Replies with a num field holding GetRegistered's count for the dist in args; that lookup is
 * synchronous, so this async method never awaits.
 */
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// 游戏服请求已经绑定了多少个角色
	/// </summary>
	public class CMD_G2L_QUERY_REGISTERED : AInnerCommand
	{
		public override ushort MsgID => IMSGID.CMD_G2L_QUERY_REGISTERED;

		public override async ETTask<DData> Handle(DData args)
		{
			int registered = LoginServerComponentSystem.GetRegistered(SingleComponent<LoginServerComponent>.Instance, args.QueryInt("dist"));
			return new DData("num", registered);
		}
	}
}
