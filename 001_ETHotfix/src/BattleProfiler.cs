/*
 * Profiling hooks marked Conditional("UNITY_EDITOR"), so calls to them are removed unless that
 * symbol is defined; even then, their bodies do nothing.
 */
using System.Diagnostics;
using ETModel;

namespace ETHotfix
{
	public static class BattleProfiler
	{
		[Conditional("UNITY_EDITOR")]
		public static void Begin(string name) { }

		[Conditional("UNITY_EDITOR")]
		public static void Begin(System.Type type) { }

		[Conditional("UNITY_EDITOR")]
		public static void End() { }

		[Conditional("UNITY_EDITOR")]
		public static void Begin(BuffType buffType) { }
	}
}
