namespace ETModel;

/// <summary>
/// The tactical trial (战术演习) runs on the center server, the Redis hash "TacticalTrial": one
/// record a run, holding each player's entry under its nick.
/// </summary>
public class TacticalTrialModule : ZoneThemeModule<TacticalTrialData>
{
    public override string Name => "TacticalTrial";

    protected override TacticalTrialData Create(string key, DData data, bool markAsDirty)
    {
        return new TacticalTrialData(key, data, markAsDirty);
    }
}

public class TacticalTrialData : ThemeModuleData
{
    public TacticalTrialData(string index, DData data, bool markAsDirty = false) : base(index, data, markAsDirty)
    {
    }
}
