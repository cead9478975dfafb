using ETModel;

namespace ETHotfix
{
	public static class TacticalTrialRules
	{
		/// <summary>
		/// Whether the higher levels wait for the activity's tutorial.
		/// </summary>
		public const bool IsTutorialEnabled = true;

		/// <summary>
		/// Level n (from 1) of the trial unlocks n - 1 days after the run's unlock day, up to the
		/// activity's Levels; levels above 1 only once the tutorial is done. Each unlocked level
		/// keeps the time it unlocked (the start of that day, or of today when it waited for the
		/// tutorial) in the theme field unlock {level: time}.
		/// </summary>
		public static void RefreshTimes(TacticalTrial trial, long now, long todayStart, long startDayStart, bool tutorialComplete)
		{
			TacticalTrialActivityConfig config = TacticalTrialConfig.GetActivity(trial.ID);
			DData times = trial.GetData("unlock") ?? new DData();
			for (int level = 1; level <= config.Levels && (level == 1 || tutorialComplete); level++)
			{
				long time = startDayStart + (config.UnlockDay + level - 2) * 86400L;
				if (time > now)
				{
					break;
				}
				if (!times.ContainsKey(level.ToString()))
				{
					times.SetLong(level.ToString(), Math.Max(time, todayStart));
				}
			}
			trial.SetData("unlock", times);
		}
	}
}
