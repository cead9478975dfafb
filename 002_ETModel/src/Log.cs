/*
 * Writes level-tagged console lines stamped with local time to the millisecond; Debug writes only
 * while App.Debug is set.
 */
namespace ETModel
{
	public static class Log
	{
		private static void Write(string level, string message)
		{
			Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}");
		}

		public static void Debug(string format, params object[] args)
		{
			if (App.Debug)
			{
				// With no args the format is written as it is, so stray braces in a plain message
				// cannot make string.Format throw.
				Write("DEBUG", args.Length == 0 ? format : string.Format(format, args));
			}
		}

		public static void Info(string message) => Write("INFO", message);

		public static void Warning(string message) => Write("WARN", message);

		public static void Error(string message) => Write("ERROR", message);

		public static void Error(Exception e) => Write("ERROR", e.ToString());
	}
}
