namespace ETModel
{
	/// <summary>
	/// The login server: roles bound per dist (the bindings live in Redis, the counts are cached
	/// here) and the state each game server last reported, by dist.
	/// </summary>
	public class LoginServerComponent : SingleComponent<LoginServerComponent>
	{
		public Dictionary<int, int> Registered = new Dictionary<int, int>();
		public Dictionary<int, DData> States = new Dictionary<int, DData>();
	}
}
