using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// 洪流 activities: the roles' damage (ThemeKuroshio.ProgLong2) is ranked per run.
	/// </summary>
	public class Theme_Kuroshio : AThemeHandler
	{
		/// <summary>
		/// The ranking's date: the day the run started.
		/// </summary>
		public int RankDate => DateMgr.Game.GetDayStartTime(StartTime);
	}
}
