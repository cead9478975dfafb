namespace Fix
{
	public static class FixHelper
	{
		/// <summary>
		/// Seconds to frame-timer time (milliseconds despite the name), through Fix64 so it
		/// rounds the same everywhere: 0.7f gives 700.
		/// </summary>
		public static long MicroSec(float seconds)
		{
			return Fix64.New(seconds).MicroSec();
		}
	}
}
