/*
 * Zone theme module whose entries keep an ordered player-id list under "allPlayers" plus one DData
 * per player, keyed by that player's id. A player's rank is their 1-based position in the list,
 * and their score is the "show" integer from their per-player data.
 */
namespace ETModel;

public class VoidClashBattleModule : ZoneThemeModule<VoidClashBattleData>
{
    public override string Name => "VoidClashBattle";

    protected override VoidClashBattleData Create(string key, DData data, bool markAsDirty)
    {
        return new VoidClashBattleData(key, data, markAsDirty);
    }
}

public class VoidClashBattleData : ThemeModuleData
{
    /// <summary>
    /// Reads the list, appends the id only if it is absent and writes the list back. Repeated calls
    /// therefore keep one entry, and the first join fixes the position used as rank.
    /// </summary>
    public void AddPlayer(string iid)
    {
        var list = GetStringList("allPlayers");
        if (list == null)
        {
            list = new System.Collections.Generic.List<string>();
        }

        if (!list.Contains(iid))
        {
            list.Add(iid);
            Set("allPlayers", list);
        }
    }

    public void SetPlayer(System.Collections.Generic.List<string> list)
    {
        Set("allPlayers", list);
    }

    public System.Collections.Generic.List<string> GetPlayers()
    {
        return GetStringList("allPlayers");
    }

    public void SetPlayerData(string iid, DData data)
    {
        SetData(iid, data);
    }

    public DData GetPlayerData(string iid)
    {
        return GetData(iid);
    }

    /// <summary>
    /// Ranks follow list order, not score. count is capped at the list size, and i runs from `from`
    /// to count inclusive while writing slot i-1, so `from` is a 1-based position. For example, 5
    /// players with from 1 and count 3 yield ranks 1 to 3. Missing player data or a missing "show"
    /// value gives a score of 0, and the method returns null when there are no players.
    /// </summary>
    public RankMember[] GetRankRecords(int from, int count)
    {
        var players = GetPlayers();
        if (players == null || players.Count == 0)
        {
            return null;
        }

        if (players.Count < count)
        {
            count = players.Count;
        }

        RankMember[] records = new RankMember[count];
        for (int i = from; i <= count; i++)
        {
            records[i - 1] = new RankMember() { Guid = players[i - 1], Rank = i, Score = GetPlayerData(players[i - 1])?.QueryInt("show", 0) ?? 0 };
        }

        return records;
    }

    /// <summary>
    /// Returns null when there are no players. An id not in the list gets Rank 0 and the default
    /// score; otherwise it gets its 1-based index and its "show" score.
    /// </summary>
    public RankMember GetRankRecord(string me)
    {
        var players = GetPlayers();
        if (players == null || players.Count == 0)
        {
            return null;
        }

        return players.Contains(me) ? new RankMember() { Guid = me, Rank = players.IndexOf(me) + 1, Score = GetPlayerData(me)?.QueryInt("show", 0) ?? 0 } : new RankMember() { Guid = me, Rank = 0 };
    }

    public VoidClashBattleData(string index, DData data, bool markAsDirty = false) : base(index, data, markAsDirty)
    {
    }
}
