namespace ETModel
{
	/// <summary>
	/// The manager's view of the servers that report their state to it, by their appId.
	/// </summary>
	public class ManagerServerComponent : SingleComponent<ManagerServerComponent>
	{
		public Dictionary<int, DData> States = new Dictionary<int, DData>();
	}
}
