using ETModel;

namespace ETHotfix
{
	public static class ManagerServerSystem
	{
		/// <summary>
		/// Keeps the latest state each server reported, by its appId, stamped with when it came.
		/// </summary>
		public static ETTask MSG_REPORT_STATE(ManagerServerComponent self, DData args)
		{
			var state = new DData(args);
			state.SetLong("at", DateMgr.Game.Now);
			self.States[args.QueryInt("appId")] = state;
			return ETTask.CompletedTask;
		}
	}
}
