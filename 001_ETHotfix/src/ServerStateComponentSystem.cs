using ETModel;

namespace ETHotfix
{
	public static class ServerStateComponentSystem
	{
		/// <summary>
		/// This server's id, roles and start time, and every ready notice received, by role.
		/// </summary>
		public static ETTask<DData> CMD_QUERY_STATE(ServerStateComponent self)
		{
			var ready = new DData();
			foreach (var kv in self.Ready)
			{
				ready.SetData(kv.Key, kv.Value);
			}
			return ETTask<DData>.FromResult(new DData("appId", App.AppId, "appType", App.AppType.ToString(), "startTime", self.StartTime, "ready", ready));
		}

		public static ETTask MSG_A2M_SERVER_READY(ServerStateComponent self, DData args) => Record(self, "admin", args);

		public static ETTask MSG_M2A_SERVER_READY(ServerStateComponent self, DData args) => Record(self, "manager", args);

		public static ETTask MSG_L2G_SERVER_READY(ServerStateComponent self, DData args) => Record(self, "login", args);

		/// <summary>
		/// The latest notice of a role replaces the one before, stamped with when it came.
		/// </summary>
		private static ETTask Record(ServerStateComponent self, string role, DData args)
		{
			var notice = new DData(args);
			notice.SetLong("at", DateMgr.Game.Now);
			self.Ready[role] = notice;
			return ETTask.CompletedTask;
		}
	}
}
