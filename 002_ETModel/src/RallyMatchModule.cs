/*
 * Zone theme module whose entries map 1-based rank numbers, stored as string keys "1", "2" and so
 * on, to a role id string, and turn that mapping into rank records.
 */
namespace ETModel;

public class RallyMatchModule : ZoneThemeModule<RallyMatchData>
{
    public override string Name => "RallyMatch";

    protected override RallyMatchData Create(string key, DData data, bool markAsDirty)
    {
        return new RallyMatchData(key, data, markAsDirty);
    }
}

public class RallyMatchData : ThemeModuleData
{
    public bool IsActive => Count > 0;

    public RallyMatchData(string index, DData data, bool markAsDirty = false) : base(index, data, markAsDirty)
    {
    }

    public string GetRank(int rank)
    {
        return GetString(rank.ToString());
    }

    /// <summary>
    /// Scans ranks 1..Count and returns the first rank holding role, or 0 when it is absent. It
    /// relies on ranks being stored contiguously from 1.
    /// </summary>
    public int GetRank(string role)
    {
        for (var i = 1; i <= Count; i++)
        {
            if (GetRank(i) == role)
            {
                return i;
            }
        }

        return 0;
    }

    public void SetRank(int rank, string role)
    {
        SetString(rank.ToString(), role);
    }

    /// <summary>
    /// Returns null when there are no entries. Otherwise it builds one record per rank; for
    /// example, Count 3 reads keys "1", "2" and "3" into ranks 1, 2 and 3.
    /// </summary>
    public RankRecord[] GetRankRecords()
    {
        if (!IsActive)
        {
            return null;
        }

        var records = new RankRecord[Count];
        for (var i = 0; i < Count; i++)
        {
            var rank = i + 1;
            records[i] = new RankRecord() { Guid = GetRank(rank), Rank = rank };
        }

        return records;
    }
}
