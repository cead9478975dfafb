namespace ETModel
{
	/// <summary>
	/// Alias dists and the dist each one stands for, as last loaded.
	/// </summary>
	public class DistAliasComponent : SingleComponent<DistAliasComponent>
	{
		public Dictionary<int, int> Alias = new Dictionary<int, int>();
	}
}
