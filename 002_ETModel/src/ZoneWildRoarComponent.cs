/*
 * Singleton component for the wild roar data and its timer, plus a settlement callback identified
 * by a timer id and a player key. Disposal releases the timer and the data.
 */
namespace ETModel;

public class ZoneWildRoarComponent : SingleComponent<ZoneWildRoarComponent>
{
    public ZoneWildRoarData Data;
    public ChainTimer Timer;
    public long SettlementId; //结算定时器id
    public string SettlementGuid; //结算时玩家key
    public Action SettlementTimer; //结算定时器

    public void ScanSettlement() //执行结算(如果存在的话)
    {
        SettlementTimer?.Invoke();
    }

    protected override void OnDisposed()
    {
        Timer?.Dispose();
        Timer = null;
        Data?.Dispose();
        Data = null;
        base.OnDisposed();
    }
}
