/*
 * Singleton component mapping integer ids to zone rank handlers.
 */
namespace ETModel;

//排名组件
public class ZoneRankComponent : SingleComponent<ZoneRankComponent>
{
    public Dictionary<int, IZoneRankHandler> Handlers = new();
}
