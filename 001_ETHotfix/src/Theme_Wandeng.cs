using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// 万灯演武 (kind 263) on the game server: its tables are checked when its window opens; a
	/// role's run gets its teams and its day's state when it opens and at each game day, and loses
	/// the teams when it is settled.
	/// </summary>
	public class Theme_Wandeng : AThemeHandler
	{
		protected override void OnStart(TimeScheduler scheduler)
		{
			WandengSettings.Validate(ID);
		}

		protected override void OnOpen(Role role, Theme theme)
		{
			WandengService.OnDaily((Wandeng)theme);
		}

		protected override void OnStep(Role role, Theme theme)
		{
			WandengService.OnDaily((Wandeng)theme);
		}

		protected override void DoExpiredBonus(Role role, Theme theme, bool expired = true)
		{
			WandengService.ClearTeams(role);
		}
	}

	/// <summary>
	/// At the start of a game day this server's legions take their 万灯演武 rosters.
	/// </summary>
	[Event("Hourly")]
	public class Event_WandengDaily : AEvent<long, int>
	{
		public override void Run(long now, int hour)
		{
			if (hour == 0 && WandengComponent.Instance != null)
			{
				WandengGameBridge.Daily();
			}
		}
	}
}
