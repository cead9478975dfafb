/*
 * Singleton component for the legion war that holds its data and timer. Its team and point lookups
 * forward to Data, so they require Data to be set; after disposal Data is null.
 */
namespace ETModel;

public class ZoneLegionWarComponent : SingleComponent<ZoneLegionWarComponent>
{
    public ZoneLegionWar Data;
    public ChainTimer Timer;

    protected override void OnDisposed()
    {
        Timer?.Dispose();
        Timer = null;
        Data?.Dispose();
        Data = null;
        base.OnDisposed();
    }

    public LegionWarTeam GetTeam(string guid)
    {
        return Data.GetTeam(guid);
    }

    public LegionWarPoint GetPoint(string guid)
    {
        return Data.GetPoint(guid);
    }

    public List<LegionWarPoint> GetLegionPoints(string legion)
    {
        return Data.GetPoints(legion);
    }
}
