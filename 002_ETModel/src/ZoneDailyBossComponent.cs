/*
 * Singleton component that keeps the zone refresh version for the daily boss.
 */
namespace ETModel;

public class ZoneDailyBossComponent : SingleComponent<ZoneDailyBossComponent>
{
    public long Version; //区服刷新更新时间版本号

    protected override void OnDisposed()
    {
        base.OnDisposed();
    }
}
