namespace ETModel
{
	public static class DDataHelper
	{
		/// <summary>
		/// A deep copy; null for null.
		/// </summary>
		public static DData CopyData(DData source) => source == null ? null : new DData(source);

		/// <summary>
		/// Puts a deep copy of every entry of source into target.
		/// </summary>
		public static void CopyEx(DData target, DData source)
		{
			foreach (var kv in CopyData(source))
			{
				target.Set(kv.Key, kv.Value);
			}
		}
	}
}
