/*
 * Singleton component holding the zone cup data and its timer; disposal releases and clears both.
 */
namespace ETModel;

public class ZoneCupComponent : SingleComponent<ZoneCupComponent>
{
    public ZoneCup Data;
    public ChainTimer Timer;

    protected override void OnDisposed()
    {
        Timer?.Dispose();
        Timer = null;
        Data?.Dispose();
        Data = null;
        base.OnDisposed();
    }
}
