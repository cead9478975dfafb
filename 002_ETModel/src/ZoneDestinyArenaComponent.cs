/*
 * Singleton component for the destiny arena that holds its data, timer, in-battle players, duel
 * pairings and the previous season's version. Disposal releases the timer and data and empties the
 * in-battle map.
 */
namespace ETModel;

public class ZoneDestinyArenaComponent : SingleComponent<ZoneDestinyArenaComponent>
{
    public ZoneDestinyArena Data;
    public ChainTimer Timer;
    public Dictionary<string, int> InBattleDict = new(); //战斗中的人
    public Dictionary<string, string> DuelDict = new(); //战斗中的人: 对手
    public long PreviousSeasonVersion; //之前赛季的版本号,用于领取奖励

    protected override void OnDisposed()
    {
        Timer?.Dispose();
        Timer = null;
        Data?.Dispose();
        Data = null;
        InBattleDict?.Clear();
        InBattleDict = null;
        base.OnDisposed();
    }
}
