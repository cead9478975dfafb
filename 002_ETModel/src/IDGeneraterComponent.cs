namespace ETModel
{
	/// <summary>
	/// Hands out ids: GetAndRetain the lowest free one from 1 and keeps it until Retain(id, false);
	/// Get a fresh id from 100000 up, never reused.
	/// </summary>
	public class IDGeneraterComponent
	{
		private readonly HashSet<long> used = new HashSet<long>();
		private long next = 100000;

		public long Get() => next++;

		public long GetAndRetain()
		{
			long id = 1;
			while (used.Contains(id))
			{
				id++;
			}
			used.Add(id);
			return id;
		}

		public void Retain(long id, bool retain)
		{
			if (retain)
			{
				used.Add(id);
			}
			else
			{
				used.Remove(id);
			}
		}

		public void Dispose()
		{
			used.Clear();
		}
	}
}
