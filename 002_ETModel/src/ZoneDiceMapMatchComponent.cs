/*
 * Singleton component holding the dice map match data and disposing it with the component.
 */
namespace ETModel;

public class ZoneDiceMapMatchComponent : SingleComponent<ZoneDiceMapMatchComponent>
{
    public ZoneDiceMapMatch Data;

    protected override void OnDisposed()
    {
        Data?.Dispose();
        Data = null;
        base.OnDisposed();
    }
}
