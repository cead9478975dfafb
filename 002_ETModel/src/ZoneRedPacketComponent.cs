/*
 * Singleton component holding the zone red packet data and disposing it with the component.
 */
namespace ETModel;

public class ZoneRedPacketComponent : SingleComponent<ZoneRedPacketComponent>
{
    public ZoneRedPacket Data;

    protected override void OnDisposed()
    {
        Data?.Dispose();
        Data = null;
        base.OnDisposed();
    }
}
