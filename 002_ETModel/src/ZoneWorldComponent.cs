/*
 * Singleton component holding the zone's world data.
 */
namespace ETModel;

public class ZoneWorldComponent : SingleComponent<ZoneWorldComponent>
{
    public ZoneWorld World; //黑洞界主界
}
