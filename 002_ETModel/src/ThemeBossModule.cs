/*
 * Zone theme module whose entries store a boss run's server time, stage, damage dealt and damage
 * target under short string keys, with setters going through the CompareSet helpers.
 */
namespace ETModel;

public class ThemeBossModule : ZoneThemeModule<ThemeBossData>
{
    public override string Name => "ThemeBoss";

    protected override ThemeBossData Create(string key, DData data, bool markAsDirty)
    {
        return new ThemeBossData(key, data, markAsDirty);
    }
}

public class ThemeBossData : ThemeModuleData
{
    /// <summary>
    /// An entry counts as active only while the stored time is positive.
    /// </summary>
    public bool IsActive => ServerTime > 0;

    public long ServerTime
    {
        get => GetLong("time");
        set => CompareSetLong("time", value);
    }

    /// <summary>
    /// Stored under the key "step" rather than under the property name, so existing data is read
    /// through that key.
    /// </summary>
    public int Stage
    {
        get => GetInt("step");
        set => CompareSetInt("step", value);
    }

    public long Damage
    {
        get => GetLong("damage");
        set => CompareSetLong("damage", value);
    }

    public long TargetDamage
    {
        get => GetLong("target");
        set => CompareSetLong("target", value);
    }

    public ThemeBossData(string index, DData data, bool markAsDirty = false) : base(index, data, markAsDirty)
    {
    }
}
