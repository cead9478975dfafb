namespace ETModel
{
	/// <summary>
	/// Cancels the waits registered on it.
	/// </summary>
	public class ETCancellationToken
	{
		private Action actions;

		public bool IsCancel { get; private set; }

		public void Add(Action action)
		{
			actions += action;
		}

		public void Cancel()
		{
			IsCancel = true;
			var a = actions;
			actions = null;
			a?.Invoke();
		}
	}
}
