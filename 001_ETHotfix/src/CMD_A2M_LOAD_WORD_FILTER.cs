/*
 * Passes the word-filter load request and its args straight to WordFilterSystem for the single
 * WordFilterComponent and returns its reply task.
 */
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// Admin运维端通知加载敏感词
	/// </summary>
	public class CMD_A2M_LOAD_WORD_FILTER : AInnerCommand
	{
		public override ushort MsgID => IMSGID.CMD_A2M_LOAD_WORD_FILTER;

		public override ETTask<DData> Handle(DData args)
		{
			return WordFilterSystem.CMD_A2M_LOAD_WORD_FILTER(SingleComponent<WordFilterComponent>.Instance, args);
		}
	}
}
