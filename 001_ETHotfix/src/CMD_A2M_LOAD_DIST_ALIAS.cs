/*
 * Hands the whole args object to DistAliasSystem for the single DistAliasComponent and returns
 * that system's reply task without waiting on it.
 */
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// 加载别名区配置
	/// </summary>
	public class CMD_A2M_LOAD_DIST_ALIAS : AInnerCommand
	{
		public override ushort MsgID => IMSGID.CMD_A2M_LOAD_DIST_ALIAS;

		public override ETTask<DData> Handle(DData args)
		{
			return DistAliasSystem.CMD_A2M_LOAD_DIST_ALIAS(SingleComponent<DistAliasComponent>.Instance, args);
		}
	}
}
