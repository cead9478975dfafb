/*
 * Zone theme module that persists its entries to a Redis hash named after the module, using a
 * revision counter so that overlapping save requests share one write. Every dirty mark bumps the
 * revision. SaveAsync waits until savedRevision reaches the revision it saw on entry, starting
 * SaveDirtyAsync only when no save is in flight and otherwise awaiting the shared
 * TaskCompletionSource. WandengData entries expose three nested DData states that are created on
 * first access.
 */
using System.Threading.Tasks;

namespace ETModel;

public class WandengModule : ZoneThemeModule<WandengData>
{
    /// <summary>
    /// Incremented on each SetDirty. savedRevision is the revision snapshot covered by the last
    /// successful write, and saving is the in-flight save shared by all waiters, null when idle.
    /// </summary>
    private long revision;
    private long savedRevision;
    private TaskCompletionSource<bool> saving;

    public override string Name => "Wandeng";

    /// <summary>
    /// New entries are marked dirty immediately so the next save writes them.
    /// </summary>
    public override ThemeModuleData New(string key, DData data)
    {
        var md = base.New(key, data);
        SetDirty(md);
        return md;
    }

    public override void SetDirty(ThemeModuleData data)
    {
        base.SetDirty(data);
        revision++;
    }

    /// <summary>
    /// With verify false, every loaded entry is marked dirty, forcing a full write. Example: with
    /// revision 5 and savedRevision 3, the call starts or joins a save, and the loop ends once that
    /// save records 5, even if marks made during the write pushed revision to 6. A failed save
    /// rethrows here through the awaited task.
    /// </summary>
    public override async ETTask SaveAsync(bool verify = true)
    {
        if (!verify)
        {
            foreach (var data in Datas.Values)
            {
                SetDirty(data);
            }
        }

        var rev = revision;
        while (savedRevision < rev)
        {
            var current = saving;
            if (current == null)
            {
                current = new();
                saving = current;
                SaveDirtyAsync(current).Coroutine();
            }

            await current.Task;
        }
    }

    /// <summary>
    /// Snapshots the dirty entries and the revision before writing. Dirties is cleared before the
    /// await, so marks made during the write stay pending for a later save. On failure the snapshot
    /// is re-added, saving is reset so the next request starts over, and the exception is passed to
    /// all waiters.
    /// </summary>
    private async ETVoid SaveDirtyAsync(TaskCompletionSource<bool> task)
    {
        var dirty = new List<WandengData>(Dirties);
        var rev = revision;
        try
        {
            var dict = new Dictionary<string, string>();
            foreach (var data in dirty)
            {
                dict.Add(data.Index, data.Export().ToRedis());
            }

            Dirties.Clear();
            if (dict.Count > 0)
            {
                await SaveValues(dict);
            }

            savedRevision = rev;
            saving = null;
            task.TrySetResult(true);
        }
        catch (Exception e)
        {
            foreach (var data in dirty)
            {
                Dirties.Add(data);
            }

            saving = null;
            task.TrySetException(e);
        }
    }

    /// <summary>
    /// Writes every entry in one multi-field hash set, with each field named by the entry's index.
    /// </summary>
    protected virtual async ETTask SaveValues(Dictionary<string, string> values)
    {
        await Redis.SafeSetMultiHashAsync(Name, values);
    }

    protected override WandengData Create(string key, DData data, bool markAsDirty)
    {
        return new WandengData(key, data, markAsDirty);
    }
}

public class WandengData : ThemeModuleData
{
    public WandengData(string index, DData data, bool markAsDirty = false) : base(index, data, markAsDirty)
    {
    }

    public DData GetLedgerState()
    {
        return GetOrCreateState("ledger");
    }

    public DData GetRankState()
    {
        return GetOrCreateState("rankState");
    }

    public DData GetCoordinationState()
    {
        return GetOrCreateState("coordination");
    }

    /// <summary>
    /// The first time a key is requested, creates an empty DData and stores it under that key, so
    /// the three state getters never return null.
    /// </summary>
    private DData GetOrCreateState(string key)
    {
        var data = GetData(key);
        if (data == null)
        {
            data = new DData();
            SetData(key, data);
        }

        return data;
    }
}
