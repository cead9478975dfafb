namespace ETModel
{
	public static class DictionaryExtend
	{
		public static void Foreach<K, V>(Dictionary<K, V> dict, Action<K> action)
		{
			foreach (K key in dict.Keys.ToList())
			{
				action(key);
			}
		}

		/// <summary>
		/// Walks the set until the function returns true.
		/// </summary>
		public static void Foreach<T>(HashSet<T> set, Func<T, bool> func)
		{
			foreach (T item in set)
			{
				if (func(item))
				{
					return;
				}
			}
		}
	}
}
