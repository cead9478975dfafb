namespace ETModel
{
	/// <summary>
	/// The accounts let in while the servers are closed to the public, as last loaded.
	/// </summary>
	public class WhiteListComponent : SingleComponent<WhiteListComponent>
	{
		public HashSet<string> Accounts = new HashSet<string>();
	}
}
