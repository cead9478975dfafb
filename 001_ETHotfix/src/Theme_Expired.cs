using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// An activity whose reward rows (for the theme's progress) and tasks a role claims while
	/// its run is open; what is finished and unclaimed when the run ends is mailed to it.
	/// </summary>
	public abstract class Theme_Expired : AThemeHandler
	{
		public const string Mail_ThemeBonusTitle = "Mail_ThemeBonusTitle";
		public const string Mail_ThemeBonusContent = "Mail_ThemeBonusContent";
		public const string Mail_ThemeExpiredContent = "Mail_ThemeExpiredContent";

		/// <summary>
		/// Claims row no's final bonus, once, when the theme's progress reached the row's Cond.
		/// </summary>
		public virtual string DoBonus(Role role, int no)
		{
			var theme = role.GetTheme(Index);
			if (theme == null) return "Activity_Expired";

			var config = theme.GetConfig(no);
			if (config == null || theme.IsBonused(no) || !theme.IsFinish(no)) return Localize.Data_Error;

			theme.SetBonused(no);
			role.GiveBonus(config.GetFinalBonusInfos(), Name);
			LogToDB(role, no, false, false);
			return null;
		}

		/// <summary>
		/// Claims task's bonus, once, when the task is finished.
		/// </summary>
		public virtual string DoBonusTask(Role role, int task)
		{
			var theme = role.GetTheme(Index);
			if (theme == null) return "Activity_Expired";

			var config = theme.GetTaskConfig(task);
			if (config == null || theme.IsTaskBonused(task) || !theme.IsTaskFinish(task)) return Localize.Data_Error;

			theme.SetTaskBonused(task);
			role.GiveBonus(config.GetBonusInfos(), Name);
			LogTask(role, task, false, false);
			return null;
		}

		/// <summary>
		/// Mails the finished, unclaimed rows (final bonus), then settles the tasks.
		/// </summary>
		protected override void DoExpiredBonus(Role role, Theme theme, bool expired = true)
		{
			var builder = BonusInfos.Create();
			foreach (var pair in theme.GetConfigs() ?? new Dictionary<int, ThemeConfig>())
			{
				if (theme.IsBonused(pair.Key) || !theme.IsFinish(pair.Key)) continue;
				theme.SetBonused(pair.Key);
				LogToDB(role, pair.Key, expired, false);
				builder.Add(pair.Value.GetFinalBonusInfos());
			}
			if (!builder.IsEmpty) SendBonus(role, theme, builder.Export(), expired);

			DoExpireTaskBonus(role, theme, expired);
		}

		/// <summary>
		/// Settles the tasks at the end of the role's run; this kind has none.
		/// </summary>
		protected virtual void DoExpireTaskBonus(Role role, Theme theme, bool expired = true)
		{
		}

		/// <summary>
		/// Mails the bonus to the role: the rewards it did not claim in time when expired.
		/// </summary>
		protected void SendBonus(Role role, Theme theme, List<BonusInfo> bonus, bool expired = true)
		{
			MailComponentSystem.Post(Mail.Personal.Create(Mail.Localize(Mail_ThemeBonusTitle, Name),
					Mail.Localize(expired ? Mail_ThemeExpiredContent : Mail_ThemeBonusContent, Name))
				.SetAttach(bonus, Name, false), theme.Domain.Guid);
		}

		/// <summary>
		/// Logs a row given to the role: claimed, or mailed (expired) when the role missed it.
		/// </summary>
		protected void LogToDB(Role role, int no, bool expired, bool flag)
		{
			Log.Info($"theme {ID} {role.Guid} row {no} expired={expired} flag={flag}");
		}

		protected void LogTask(Role role, int task, bool expired, bool flag)
		{
			Log.Info($"theme {ID} {role.Guid} task {task} expired={expired} flag={flag}");
		}

		/// <summary>
		/// Whether the theme belongs to the activity's run that is open now.
		/// </summary>
		protected bool IsServerActivated(Theme theme)
		{
			return IsOpening() && theme.StartTime == StartTime;
		}
	}
}
