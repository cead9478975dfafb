/*
 * Singleton component for the zone dan ladder that holds its data, timer, scanner, the set of
 * players currently challenging and pending battles by id. ZoneDanBattle records one challenge
 * between an attacker and a defender together with their names, ranks and an expiry time.
 */
namespace ETModel;

public class ZoneDanComponent : SingleComponent<ZoneDanComponent>
{
    public ChainTimer Timer;
    public ZoneDan Data;
    public Scanner Scanner;
    public HashSet<string> BusyList = new(); //正在挑战的人
    public Dictionary<long, ZoneDanBattle> Battles = new();
}

public class ZoneDanBattle
{
    public long ID;
    public string Attacker;
    public string AtkName;
    public int AtkRank;
    public string Defender;
    public string DefName;
    public int DefRank;
    public long ExpiredTime;

    /// <summary>
    /// The ID comes from IdGenerater.GenerateId. The expiry is expired units after
    /// DateMgr.Game.Now; for example, Now 1000 with the default of 10 gives 1010.
    /// </summary>
    public static ZoneDanBattle Create(string attacker, string atkName, int atkRank, string defender, string defName,
        int defRank,
        int expired = 10)
    {
        return new()
        {
            ID = IdGenerater.GenerateId(),
            Attacker = attacker,
            AtkName = atkName,
            AtkRank = atkRank,
            Defender = defender,
            DefName = defName,
            DefRank = defRank,
            ExpiredTime = DateMgr.Game.Now + expired
        };
    }
}
