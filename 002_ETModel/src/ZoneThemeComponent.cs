/*
 * Singleton component for zone themes that holds theme modules by name, theme handlers by id and
 * gameplay domain data by id, plus a scanner disposed with the component. Lookups by id return
 * null for an unknown id or a type mismatch, and domain data is loaded once per id through
 * GameplayDomain.Create. IZoneThemeHandler is the base class for handlers and wraps a
 * TimeScheduler that supplies start and end times.
 */
namespace ETModel;

public class ZoneThemeComponent : SingleComponent<ZoneThemeComponent>
{
    public Scanner Scanner; //扫描器
    public Dictionary<string, ThemeModule> Modules = new(); //主题数据集
    public Dictionary<int, IZoneThemeHandler> Handlers = new();
    public Dictionary<int, ZoneGameplayDomain> Datas = new();

    /// <summary>
    /// Null both when id is missing and when its handler is not a T.
    /// </summary>
    public T GetHandler<T>(int id) where T : IZoneThemeHandler
    {
        return Handlers.TryGetValue(id, out var handler) ? handler as T : null;
    }

    /// <summary>
    /// Returns null for an unknown id and for data that is not a T.
    /// </summary>
    public T GetData<T>(int id) where T : ZoneGameplayDomain
    {
        if (Datas.TryGetValue(id, out var data))
        {
            return data as T;
        }

        return null;
    }

    /// <summary>
    /// The dictionary is captured before the await, so the result goes into the dictionary that was
    /// current when loading began. Add throws if the id was already loaded, including by an
    /// overlapping load.
    /// </summary>
    public async ETTask LoadDataAsync<T>(int id) where T : ZoneGameplayDomain, new()
    {
        var dict = Datas;
        var data = await GameplayDomain.Create<T>(id);
        dict.Add(id, data);
    }

    protected override void OnDisposed()
    {
        base.OnDisposed();
        Scanner?.Dispose();
        Scanner = null;
    }
}

public abstract class IZoneThemeHandler
{
    public int ID { get; protected set; }
    public string Name { get; protected set; }
    public string Index { get; protected set; }
    public int ThemeId { get; protected set; }
    public TimeScheduler Scheduler;
    public abstract bool IsWorking { get; }
    public abstract bool IsOpening();
    public abstract void Start(bool runInitEvent);

    /// <summary>
    /// A negative scheduler start time, for example -1, reads as 0. Scheduler must be assigned
    /// before StartTime, EndTime, Dispose or Reset are used.
    /// </summary>
    public long StartTime => Scheduler.StartTime >= 0 ? Scheduler.StartTime : 0;
    public long EndTime => Scheduler.EndTime;

    /// <summary>
    /// The scheduler is disposed before the OnDispose hook runs, so subclasses see it already
    /// disposed.
    /// </summary>
    public void Dispose()
    {
        Scheduler.Dispose();
        OnDispose();
    }

    public virtual void Reset()
    {
        Scheduler.Reset();
    }

    protected virtual void OnDispose()
    {
    }

    public abstract ETTask LoadAsync();
}
