namespace ETModel
{
	/// <summary>
	/// One audited platform operation, kept in Mongo.Admin under the caller's transaction id (_tid).
	/// </summary>
	public class AdminAuditLog
	{
		public string Id;
		public string Operation;
		public string Args;
		public long Time;
	}
}
