/*
 * Singleton component holding the legion cup data and its timer; disposal releases and clears
 * both.
 */
namespace ETModel;

public class ZoneLegionCupComponent : SingleComponent<ZoneLegionCupComponent>
{
    public ZoneLegionCup Data;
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
