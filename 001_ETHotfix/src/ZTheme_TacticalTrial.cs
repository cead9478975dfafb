using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// The tactical trial (战术演习) on the center server; ZoneThemeTacticalTrialSystem answers the
	/// game servers over the record of the run now working.
	/// </summary>
	public class ZTheme_TacticalTrial : AZoneThemeModuleHandler<TacticalTrialModule>
	{
		protected override string ModuleName => "TacticalTrial";

		public TacticalTrialData Data => Module.GetValue(ID, StartTime);
	}
}
