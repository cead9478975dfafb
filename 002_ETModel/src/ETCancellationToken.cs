namespace ETModel
{
	/// <summary>
	/// A token that can stop the waits it is handed to; nothing in this program cancels one.
	/// </summary>
	public class ETCancellationToken
	{
	}
}
