/*
 * Hands the admin server's state report to ManagerServerSystem on the single
 * ManagerServerComponent; as a one-way message, it returns no data.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 后台Admin服务器状态上报
    /// </summary>
    public class MSG_A2M_REPORT_STATE : AInnerMessage
    {
        public override ushort MsgID => IMSGID.MSG_A2M_REPORT_STATE;

		protected override ETTask Process(DData args)
		{
			return ManagerServerSystem.MSG_REPORT_STATE(SingleComponent<ManagerServerComponent>.Instance, args);
		}
	}
}
