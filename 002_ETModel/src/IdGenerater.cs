namespace ETModel
{
	/// <summary>
	/// Ids unique within the process: app id in the top bits, then seconds, then a counter.
	/// </summary>
	public static class IdGenerater
	{
		private static long value;

		public static long GenerateId()
		{
			if (value == 0)
			{
				Interlocked.CompareExchange(ref value, ((long)(App.AppId & 0xFFFF) << 47) | (DateTimeOffset.UtcNow.ToUnixTimeSeconds() << 16), 0);
			}
			return Interlocked.Increment(ref value);
		}
	}

	public static class Reflection
	{
		public const System.Reflection.BindingFlags BindingPublicInvoker = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance;
	}
}
