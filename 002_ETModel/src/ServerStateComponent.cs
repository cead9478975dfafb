namespace ETModel
{
	/// <summary>
	/// This server's start time and the ready notices it got from the other servers, by role.
	/// </summary>
	public class ServerStateComponent : SingleComponent<ServerStateComponent>
	{
		public long StartTime = DateMgr.Game.Now;
		public Dictionary<string, DData> Ready = new Dictionary<string, DData>();
	}
}
