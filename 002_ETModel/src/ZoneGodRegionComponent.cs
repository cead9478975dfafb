/*
 * Singleton component for the god-region contest that holds its data, timer, scanner, a stored
 * bless callback with its timer id, busy players by numeric guid and pending battles.
 * ZoneGodRegionBattle records one challenge with both sides' ranks, power and names, plus the
 * outcome, a robot flag and an expiry.
 */
namespace ETModel;

public class ZoneGodRegionComponent : SingleComponent<ZoneGodRegionComponent>
{
    public ZoneGod Data; //战神位争夺
    public ChainTimer Timer; //定时器
    public Scanner Scanner; //扫描器
    public long BlessTimerId; //战神降福定时器id
    public Action BlessTimer; //战神降福定时器

    public void ScanBless() //执行战神降福(如果存在的话)
    {
        BlessTimer?.Invoke();
    }

    public HashSet<long> BusyList = new(); //正在挑战的人 玩家guid
    public Dictionary<long, ZoneGodRegionBattle> Battles = new();
}

public class ZoneGodRegionBattle
{
    public long Id;
    public long Attacker;
    public int AtkRank;
    public long AtkPower;
    public string AtkName;
    public long Defender;
    public int DefRank;
    public long DefPower;
    public string DefName;
    public bool IsWin;
    public bool IsRobot;
    public long ExpiredTime;
}
