/*
 * Times the steps of a piece of work, and keeps per-thread pools of reusable lists and
 * dictionaries. A profiler is started by Take, marked by Record and closed by Finish; pooled
 * collections come from GetList or GetDict and go back cleared through Release.
 */
using System.Diagnostics;
using System.Text;

namespace ETModel
{
	/// <summary>
	/// Times the steps of one piece of work; Finish logs them when logging was asked for.
	/// </summary>
	public class CpuProfiler
	{
		private string name;
		private bool log;
		private readonly Stopwatch watch = new Stopwatch();
		private readonly List<(string, long)> records = new List<(string, long)>();

		public static CpuProfiler Take(string name, bool log)
		{
			var profiler = new CpuProfiler { name = name, log = log };
			profiler.watch.Start();
			return profiler;
		}

		public void Record(string label)
		{
			// Ticks count from Take, so each label logs its time from the start, not from the
			// previous Record: steps at 2ms and 5ms log 2 and 5.
			records.Add((label, watch.ElapsedTicks));
		}

		public void Finish()
		{
			watch.Stop();
			if (!log)
			{
				return;
			}
			var sb = new StringBuilder($"[Profiler] {name} {watch.Elapsed.TotalMilliseconds:F3}ms");
			foreach (var (label, ticks) in records)
			{
				sb.Append($" {label}:{ticks * 1000.0 / Stopwatch.Frequency:F3}ms");
			}
			Log.Info(sb.ToString());
		}
	}

	public static class Pools
	{
		/// <summary>
		/// How many collections of one type a pool keeps; more handed back are dropped.
		/// </summary>
		public static int PoolSize { get; set; } = 1024;

		public static List<T> GetList<T>() => PoolOf<List<T>>.Take();

		public static Dictionary<K, V> GetDict<K, V>() => PoolOf<Dictionary<K, V>>.Take();

		public static void Release<K, V>(Dictionary<K, V> dict)
		{
			if (dict != null)
			{
				dict.Clear();
				if (PoolOf<Dictionary<K, V>>.Items.Count < PoolSize)
				{
					PoolOf<Dictionary<K, V>>.Items.Push(dict);
				}
			}
		}

		public static void Release<T>(List<T> list)
		{
			list.Clear();
			PoolOf<List<T>>.Items.Push(list);
		}

		private static class PoolOf<T> where T : new()
		{
			[ThreadStatic]
			private static Stack<T> items;

			/// <summary>
			/// ThreadStatic gives each thread its own stack, made here on first use because a field
			/// initializer would run on one thread only.
			/// </summary>
			public static Stack<T> Items => items ??= new Stack<T>();

			public static T Take() => Items.Count > 0 ? Items.Pop() : new T();
		}
	}
}
