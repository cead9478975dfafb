/*
 * Singleton component for the destiny arena cup that holds its data, timer and vote tallies.
 * VoteCounters[stage][team] gives the vote count, and the tallies are cleared on disposal.
 */
namespace ETModel;

public class ZoneDestinyArenaCupComponent : SingleComponent<ZoneDestinyArenaCupComponent>
{
    public ZoneDestinyArenaCup Data;
    public ChainTimer Timer;
    public Dictionary<int, Dictionary<int, int>> VoteCounters = new(); //关卡，队伍，数量

    protected override void OnDisposed()
    {
        Timer?.Dispose();
        Timer = null;
        Data?.Dispose();
        Data = null;
        VoteCounters?.Clear();
        VoteCounters = null;
        base.OnDisposed();
    }
}
