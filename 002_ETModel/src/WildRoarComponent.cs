namespace ETModel;

/// <summary>
/// The game server's wild roar race (迷踪兽): the legions its roles signed up today, kept in
/// WildRoarData (Redis hashes "WildRoarData:{DistId}:p1/p2").
/// </summary>
public class WildRoarComponent : SingleComponent<WildRoarComponent>
{
    public WildRoarData Data;

    protected override void OnDisposed()
    {
        Data?.Dispose();
        Data = null;
        base.OnDisposed();
    }
}

/// <summary>
/// One wild roar item: Id is the item, Speed what each use adds to the legion's speed for Time
/// seconds, Max the uses of it a legion may have running at once; one costs CostNum of item CostId.
/// </summary>
public class WildRoarItemConfig : IConfig
{
    public double Speed => QueryDouble("Speed");

    public int Time => QueryInt("Time");

    public int Max => QueryInt("Max");

    public int CostId => QueryInt("CostId");

    public int CostNum => QueryInt("CostNum");
}

[ConfigAttribute(-1073741568)]
public class WildRoarItemConfigCategory : ACategory<WildRoarItemConfig>
{
    public static WildRoarItemConfigCategory Instance;

    public override Type ConfigType => typeof(WildRoarItemConfig);

    public override string ConfigFile => "WildRoarItemConfig";

    public override void EndInit()
    {
        base.EndInit();
        Instance = this;
    }
}
