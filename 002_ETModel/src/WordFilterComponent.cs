namespace ETModel
{
	/// <summary>
	/// The sensitive words, as last loaded.
	/// </summary>
	public class WordFilterComponent : SingleComponent<WordFilterComponent>
	{
		public List<string> Words = new List<string>();
	}
}
