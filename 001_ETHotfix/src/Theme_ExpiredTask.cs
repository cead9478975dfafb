using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// An activity of tasks: at the end of a role's run its finished, unclaimed tasks are mailed.
	/// </summary>
	public abstract class Theme_ExpiredTask : Theme_Expired
	{
		protected override void DoExpireTaskBonus(Role role, Theme theme, bool expired = true)
		{
			var builder = BonusInfos.Create();
			foreach (var pair in theme.GetTasks() ?? new Dictionary<int, ThemeTaskConfig>())
			{
				if (theme.IsTaskBonused(pair.Key) || !theme.IsTaskFinish(pair.Key)) continue;
				theme.SetTaskBonused(pair.Key);
				LogTask(role, pair.Key, expired, false);
				builder.Add(pair.Value.GetBonusInfos());
			}
			if (!builder.IsEmpty) SendBonus(role, theme, builder.Export(), expired);
		}
	}
}
