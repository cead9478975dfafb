/*
 * Keeps a player's 万灯 delivery records and member departure times inside a distributed gameplay
 * domain. WandengGameData.Import builds WandengDeliveryData from the saved delivery section and
 * registers a WandengDepartureData object, and ExportToDbase puts a byte copy of the delivery
 * values back under the same key. Delivery records live in memory in Values, and those without a
 * result are also tracked in Pending. Register only changes memory, while Save, Complete and
 * ClearExpired push changes to a Redis hash through Write. Kept records carry a result and are
 * purged once 30 days have passed after their end time.
 */
using System;
using System.Collections.Generic;

namespace ETModel
{
    public class WandengDeliveryData
    {
        /// <summary>
        /// Records that have no "result" yet, keyed like Values and holding the same record
        /// objects.
        /// </summary>
        public readonly Dictionary<string, DData> Pending = new();
        private readonly WandengGameData domain;

        public DData Values { get; }

        public string HashKey => domain.GenerateKey("delivery");

        public WandengDeliveryData(WandengGameData domain, DData data)
        {
            this.domain = domain;
            // Values is a deep copy of the saved delivery section, or an empty DData when there is
            // no data or no such section. Edits to Values therefore never touch the caller's data.
            Values = Copy(data?.QueryData(WandengGameData.SaveKey.Delivery));
            foreach (var row in Values)
            {
                var delivery = (DData)row.Value;
                // Only records still waiting for a result go into Pending. Completed records stay
                // in Values until ClearExpired removes them.
                if (delivery.QueryData("result") is null) Pending.Add(row.Key, delivery);
            }
        }

        public DData Register(string key, ushort msgId, DData args, long at)
        {
            // A zero msgId, a non-positive time or missing args is rejected before anything is
            // stored.
            if (string.IsNullOrEmpty(key) || msgId == 0 || args is null || at <= 0)
                throw new ArgumentException("万灯通知缺少有效编号、内容或时间");
            var old = Get(key);
            // Registering the same key twice returns the first record unchanged. The new args are
            // ignored and Pending is not touched again.
            if (old is not null) return old;
            // The id and start fields are copied out of args (0 when absent), and args itself is
            // stored as a deep copy.
            var record = new DData("msgId", (int)msgId, "id", args.QueryInt("id", 0), "start",
                args.QueryLong("start", 0), "at", at, "args", Copy(args));
            // Only memory changes here. The record reaches Redis once Save or Complete is called
            // for this key.
            Values.SetData(key, record);
            Pending.Add(key, record);
            return record;
        }

        public DData Get(string key) => Values.QueryData(key);

        public async ETTask Save(string key)
        {
            var record = Get(key);
            if (record is null) return;
            // A copy is written, so later edits to the in-memory record cannot change what is
            // handed to Write.
            await Write(key, Copy(record));
        }

        /// <summary>
        /// With keep, result must be non-null. A copy of the record with the result attached is
        /// written to Redis and then replaces the entry in Values. Without keep, the hash field is
        /// removed and the record leaves Values. An unknown key does nothing.
        /// </summary>
        public async ETTask Complete(string key, DData result, bool keep)
        {
            var old = Get(key);
            if (old is null) return;
            if (keep)
            {
                if (result is null) throw new ArgumentNullException(nameof(result));
                var saved = Copy(old);
                saved.SetData("result", Copy(result));
                // The write happens before Values changes. If Write throws, memory and Pending
                // stay as they were.
                await Write(key, saved);
                Values.SetData(key, saved);
            }
            else
            {
                await Write(key, null);
                Values.Remove(key);
            }
            // Pending is cleared in both branches, so a completed key is never offered again as
            // waiting.
            Pending.Remove(key);
        }

        public async ETTask ClearExpired(long now)
        {
            // Keys are gathered first because Values cannot be modified while it is being
            // enumerated.
            var keys = new List<string>();
            foreach (var row in Values)
            {
                if (IsExpired((DData)row.Value, now)) keys.Add(row.Key);
            }
            foreach (var key in keys)
            {
                var record = Get(key);
                // Each candidate is checked again, because the record under a key may be replaced
                // between awaits.
                if (IsExpired(record, now))
                {
                    await Write(key, null);
                    // Values is removed from only if the key still holds the same object that was
                    // judged expired. A record that Complete swapped in during the await is left
                    // alone.
                    if (ReferenceEquals(Get(key), record)) Values.Remove(key);
                }
            }
        }

        private static bool IsExpired(DData record, long now)
        {
            // Records without a result never expire, and neither does a null record.
            if (record?.QueryData("result") is null) return false;
            var args = record.QueryData("args");
            // When args has a "proof" entry, its "end" is used. The code falls back to args' own
            // "end" only when no proof is found. A missing value gives 0.
            var ended = args?.QueryData("proof")?.QueryLong("end", 0) ?? args?.QueryLong("end", 0) ?? 0;
            // The 30-day window is 2,592,000 units, so now must use the same units as end
            // (seconds). Example: with end 1,000,000, the record expires once now reaches
            // 3,592,000. An end of 0 never expires.
            return ended > 0 && ended + 30 * 24 * 60 * 60L <= now;
        }

        /// <summary>
        /// A null record deletes the field from the domain's delivery hash. Otherwise the record is
        /// stored in its Redis form. The method is virtual so the storage can be replaced.
        /// </summary>
        protected virtual async ETTask Write(string key, DData record)
        {
            if (record is null)
                await domain.Redis.SafeRemoveHashAsync(HashKey, key);
            else
                await domain.Redis.SafeSetHashAsync(HashKey, key, record.ToRedis());
        }

        private static DData Copy(DData source)
        {
            // Deep copy by serializing to bytes and back. A null source yields a fresh empty DData
            // rather than null.
            return source is null ? new() : DData.FromBytes(source.ToBytes());
        }
    }

    public class WandengDepartureData:AGameplayObject
    {
        public override string DataKey => WandengGameData.SaveKey.Departures;

        public WandengDepartureData(DDomain domain, DData data) : base(domain, data)
        {
        }

        /// <summary>
        /// Keeps the latest departure time per guid. A time equal to or older than the stored one
        /// is ignored.
        /// </summary>
        public void Record(string guid, long at)
        {
            if (string.IsNullOrEmpty(guid) || at <= 0)
                throw new ArgumentException("万灯退出记录无效");
            if (GetLong(guid, 0) >= at) return;
            SetLong(guid, at);
        }
    }

    /// <summary>
    /// 玩家万灯数据
    /// </summary>
    public class WandengGameData : DistGameplayDomain
    {
        public class SaveKey
        {
            public const string Delivery = "delivery";
            public const string Departures = "departures";
            /// <summary>
            /// The order and contents here decide which sections DistGameplayDomain treats as this
            /// domain's data.
            /// </summary>
            public static readonly string[] All = new string[] { Delivery, Departures };
        }

        public WandengDeliveryData Delivery;
        public WandengDepartureData Departures;

        protected override string[] DataKeys => SaveKey.All;

        public WandengGameData() : base("WandengGame")
        {
        }

        protected override void Import(DData data)
        {
            // The delivery data is built through the virtual CreateDelivery and is not passed to
            // AddDObject. That is why ExportToDbase writes it out separately.
            Delivery = CreateDelivery(data);
            Departures = AddDObject(new WandengDepartureData(this, data));
        }

        protected virtual WandengDeliveryData CreateDelivery(DData data)
        {
            return new WandengDeliveryData(this, data);
        }

        public override DData ExportToDbase()
        {
            var data = base.ExportToDbase();
            // A byte round-trip copy, so the exported data does not share objects with the live
            // Values.
            var delivery = DData.FromBytes(Delivery.Values.ToBytes());
            data.SetData(SaveKey.Delivery, delivery);
            return data;
        }

        public ETTask ClearExpired(long now)
        {
            return Delivery.ClearExpired(now);
        }

        public static string GetConfirmationKey(int id, long start, string battleId)
        {
            if (id <= 0 || start <= 0 || string.IsNullOrEmpty(battleId))
                throw new ArgumentException("万灯确认回执缺少有效活动期次或战斗编号");
            // Example: id 5, start 1000, battleId "b1" gives "guard:5:1000:b1".
            return $"guard:{id}:{start}:{battleId}";
        }
    }

    /// <summary>
    /// The activity kinds (ThemePoolConfig ids) the code names.
    /// </summary>
    public static class ThemeType
    {
        public const int Wandeng = 263;
    }

    /// <summary>
    /// A role's run of 万灯演武: its daily state State (field "wd"), the highest level it cleared in
    /// the run and a copy of its last battle.
    /// </summary>
    public class Wandeng : Theme
    {
        public DData State
        {
            get => GetData("wd");
            set => SetData("wd", value);
        }

        public int HighestLevel
        {
            get => GetInt("highest");
            set => SetInt("highest", value);
        }

        public DData Battle
        {
            get => GetData("battle");
            set => SetData("battle", value);
        }

        public Wandeng(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
        {
        }
    }

    public partial class PlayerProfile
    {
        /// <summary>
        /// The highest 万灯演武 level the role has cleared in any run.
        /// </summary>
        public int WandengBestLevel
        {
            get => GetInt("wandengBest");
            set => SetInt("wandengBest", value);
        }
    }

    /// <summary>
    /// The game server's 万灯演武 deliveries to the zone and its members' departures
    /// (WandengGameData); Sending holds the deliveries on their way, by key.
    /// </summary>
    public class WandengComponent : SingleComponent<WandengComponent>
    {
        public WandengGameData Data;

        public bool Initialized;

        /// <summary>
        /// Pending send results per delivery key, each completed through its TaskCompletionSource.
        /// </summary>
        public readonly Dictionary<string, System.Threading.Tasks.TaskCompletionSource<DData>> Sending = new();

        public Scanner Scanner;

        protected override void OnDisposed()
        {
            base.OnDisposed();
            // The scanner is disposed with the component and the reference cleared, so it cannot
            // be used after disposal.
            Scanner?.Dispose();
            Scanner = null;
        }
    }
}
