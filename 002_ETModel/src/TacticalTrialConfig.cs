namespace ETModel
{
	/// <summary>
	/// A tactical trial (战术演习) activity by activity id: the heroes it may be fought with
	/// (Heroes, the first the default), the tutorial step that opens its higher levels (Tutorial),
	/// the day of a run it unlocks on (UnlockDay, 1 the first), its number of levels (Levels) and
	/// the wins a day each daily target needs (Targets, target 1 first).
	/// </summary>
	public class TacticalTrialActivityConfig : IConfig
	{
		public int[] Heroes => QueryIntArrayS("Heroes");

		public int Tutorial => QueryInt("Tutorial");

		public int UnlockDay => QueryInt("UnlockDay");

		public int Levels => QueryInt("Levels");

		public int[] Targets => QueryIntArrayS("Targets");
	}

	[ConfigAttribute(-1073741568)]
	public class TacticalTrialActivityConfigCategory : ACategory<TacticalTrialActivityConfig>
	{
		public static TacticalTrialActivityConfigCategory Instance;

		public override Type ConfigType => typeof(TacticalTrialActivityConfig);

		public override string ConfigFile => "Theme/TacticalTrialActivityConfig";

		public override void EndInit()
		{
			base.EndInit();
			Instance = this;
		}
	}

	public static class TacticalTrialConfig
	{
		public static TacticalTrialActivityConfig GetActivity(int themeId) => TacticalTrialActivityConfigCategory.Instance?.Get(themeId);

		public static int[] GetBattleHeroes(TacticalTrialActivityConfig config) => config.Heroes;

		/// <summary>
		/// The hero the role chose (theme field battleHero), else the activity's first.
		/// </summary>
		public static int GetBattleHero(TacticalTrial trial)
		{
			int hero = trial.GetInt("battleHero", 0);
			return hero != 0 ? hero : GetActivity(trial.ID)?.Heroes[0] ?? 0;
		}

		/// <summary>
		/// Whether the role has done the activity's tutorial (none needed when Tutorial is 0).
		/// </summary>
		public static bool IsTutorialComplete(TacticalTrialInfo info, TacticalTrialActivityConfig config) => info.Tutorial >= config.Tutorial;
	}
}
