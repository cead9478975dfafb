/*
 * Routes Wandeng legion events between this game server, the zone server and other game servers,
 * and lets a fence request wait until earlier events have settled. Capture records an in-flight
 * Receipt for an incoming battle request in the shared Pending list, where it stays until
 * disposed. Member and Snapshot, the latter run by Daily, build member-change and roster events.
 * SendMemberEvent registers each event under a stable key in the delivery store, and Deliver sends
 * it through DeliverOnce, keeping only an accepted result. Fence waits for matching receipts and
 * in-flight sends, checks that nothing earlier is still pending, then sends the fence
 * acknowledgement to the zone.
 */
using ETModel;

namespace ETHotfix
{
    public static class WandengGameBridge
    {
        internal const ushort SnapshotOpcode = IMSGID.CMD_G2CS_WANDENG_SNAPSHOT;
        internal const ushort MemberOpcode = IMSGID.CMD_G2CS_WANDENG_MEMBER;
        internal const ushort WinOpcode = IMSGID.CMD_G2CS_WANDENG_GUARD_WIN;
        internal const ushort FenceOpcode = IMSGID.CMD_G2CS_WANDENG_FENCE_ACK;
        internal const ushort LegionIdentityOpcode = IMSGID.CMD_G2G_WANDENG_IDENTITY;
        internal const ushort LegionConfirmOpcode = IMSGID.CMD_G2G_WANDENG_CONFIRM;

        /// <summary>
        /// Fence and HasPending treat every receipt in this list as unfinished work; Capture adds
        /// entries and only Receipt.Dispose removes them.
        /// </summary>
        private static readonly System.Collections.Generic.List<Receipt> Pending = new System.Collections.Generic.List<Receipt>();

        /// <summary>
        /// Disposing removes the receipt and completes Done, which releases any Fence awaiting it;
        /// a second Dispose finds nothing to remove and TrySetResult does nothing.
        /// </summary>
        public sealed class Receipt : System.IDisposable
        {
            public int Id;
            public long Start;
            public long ReceivedAt;
            public readonly System.Threading.Tasks.TaskCompletionSource<bool> Done = new System.Threading.Tasks.TaskCompletionSource<bool>();
            public void Dispose() { Pending.Remove(this); Done.TrySetResult(true); }
        }

        /// <summary>
        /// The receive time is written into args before the null return, so callers see
        /// "_wdReceive" either way. Null means the player has neither an open Wandeng theme nor a
        /// recorded started battle. If the recorded battle has the same battleId, its id and start
        /// win; otherwise the theme's values are used, falling back to the record. Example: record
        /// battleId "b1", args "b2", theme ID 5 gives Id 5.
        /// </summary>
        public static Receipt Capture(Player player, DData args)
        {
            long now = DateMgr.Game.Now;
            args.SetLong("_wdReceive", now);
            Wandeng wandeng = player.Role.GetThemeByType(ThemeType.Wandeng) as Wandeng;
            DData startedBattle = player.Role.Record.GetData("wandengBattle");
            if (wandeng == null && startedBattle == null) return null;
            bool matchesStartedBattle = startedBattle != null
                && startedBattle.QueryString("battleId") == args.QueryString("battleId");
            Receipt receipt = new Receipt
            {
                Id = matchesStartedBattle ? startedBattle.QueryInt("id") : wandeng?.ID ?? startedBattle.QueryInt("id"),
                Start = matchesStartedBattle ? startedBattle.QueryLong("start") : wandeng?.StartTime ?? startedBattle.QueryLong("start"),
                ReceivedAt = now
            };
            Pending.Add(receipt);
            return receipt;
        }

        /// <summary>
        /// The app id encoded in the legion guid picks the handler: this app answers locally, a
        /// known other server gets the request forwarded with LegionIdentityOpcode, and an unknown
        /// one gets a rejection.
        /// </summary>
        public static async ETTask<DData> GetLegionIdentity(DData args)
        {
            string guid = args.QueryString("legion");
            if (string.IsNullOrEmpty(guid)) return new DData("accepted", false, "reason", "missing_legion");
            if (RadixHelper.AppId(guid) == App.AppId) return await WandengLegionService.GetIdentity(args);
            GameServerConfig server = GameServerConfigCategory.Instance.Get(RadixHelper.AppId(guid));
            if (server == null) return new DData("accepted", false, "reason", "missing_legion_server");
            return await InnerCommand.Send(server.InnerIPPort, LegionIdentityOpcode, args);
        }

        /// <summary>
        /// Same routing as GetLegionIdentity, but local calls go to WandengLegionService.Confirm
        /// and forwarded ones use LegionConfirmOpcode.
        /// </summary>
        public static async ETTask<DData> ConfirmLegionWin(DData args)
        {
            string guid = args.QueryString("legion");
            if (string.IsNullOrEmpty(guid)) return new DData("accepted", false, "reason", "missing_legion");
            if (RadixHelper.AppId(guid) == App.AppId) return await WandengLegionService.Confirm(args);
            GameServerConfig server = GameServerConfigCategory.Instance.Get(RadixHelper.AppId(guid));
            if (server == null) return new DData("accepted", false, "reason", "missing_legion_server");
            return await InnerCommand.Send(server.InnerIPPort, LegionConfirmOpcode, args);
        }

        /// <summary>
        /// Writes id and start into the caller's args, then strips "op" only from the copy sent to
        /// the zone server chosen by start.
        /// </summary>
        public static ETTask<DData> Send(int id, long start, ushort msgId, DData args)
        {
            args.SetInt("id", id);
            args.SetLong("start", start);
            DData copy = WandengSettings.Copy(args);
            copy.Remove("op");
            return Api.Zone.SendZone(start, msgId, copy);
        }

        /// <summary>
        /// Lazily yields the currently open Wandeng handlers; yields nothing before ThemeComponent
        /// exists.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Theme_Wandeng> Handlers()
        {
            if (ThemeComponent.Instance == null) yield break;
            foreach (IThemeHandler handler in ThemeComponent.Instance.Handlers.Values)
            {
                if (handler is Theme_Wandeng wandeng && wandeng.IsOpening()) yield return wandeng;
            }
        }

        /// <summary>
        /// Builds one roster per legion per handler, stored in the legion profile under
        /// "wdSnapshots" with the key "id:start", which ContributionReason reads back. A snapshot
        /// already stored for this day is resent, not rebuilt, so the roster stays as first
        /// captured.
        /// </summary>
        public static void Snapshot(Theme_Wandeng handler, long day, long capturedAt)
        {
            if (LegionComponent.Instance == null) return;
            bool newServerFirstDay = day == App.OpenDayTime;
            foreach (Legion legion in LegionComponent.Instance.Legions.Values)
            {
                string activityKey = handler.ID.ToString() + ":" + handler.StartTime.ToString();
                DData records = WandengSettings.Copy(legion.Profile.GetData("wdSnapshots"));
                DData existing = records.QueryData(activityKey);
                if (existing != null && existing.QueryLong("day") == day)
                {
                    SendMemberEvent(SnapshotOpcode, WandengSettings.Copy(existing)).Coroutine();
                    continue;
                }
                long firstSnapshotAt = System.Math.Max(legion.Profile.CreateTime, handler.StartTime);
                // Daily passes capturedAt equal to day, so it always builds. Otherwise only the
                // opening day's first snapshot is allowed. Example: createTime 5000, handler start
                // 4000, capturedAt 5000 builds; with start 6000 the first snapshot time is 6000
                // and the legion is skipped with a warning.
                if (capturedAt != day && !(newServerFirstDay && capturedAt == firstSnapshotAt))
                {
                    Log.Warning("万灯缺少真实零点成员快照，无法以当前名单补造：" + legion.Guid);
                    continue;
                }
                DData members = new();
                foreach (LegionMember member in legion.Members.Values)
                {
                    // Members whose join is still pending are left out, matching how ConfirmBattle
                    // treats them as having no legion.
                    if (member.GetBoolean("wdJoinPending", false)) continue;
                    // May issue and save a new token, so snapshot tokens match the guard authority
                    // that ContributionReason compares against.
                    DData identity = WandengLegionService.GetMemberIdentity(legion, member.Guid, member.JoinTime);
                    members.SetData(member.Guid, new DData("joinTime", member.JoinTime, "version", 0, "dist", member.Dist,
                        "token", identity.QueryString("token")));
                }
                DData snapshot = new("id", handler.ID, "start", handler.StartTime, "end", handler.EndTime,
                    "day", day, "legion", legion.Guid, "snapshotAt", capturedAt,
                    "firstSnapshotAt", System.Math.Max(legion.Profile.CreateTime, handler.StartTime),
                    "newServerFirstDay", newServerFirstDay,
                    "members", members, "name", legion.Name);
                records.SetData(activityKey, WandengSettings.Copy(snapshot));
                legion.Profile.SetData("wdSnapshots", records);
                legion.SaveAsync().Coroutine();
                SendMemberEvent(SnapshotOpcode, snapshot).Coroutine();
            }
        }

        /// <summary>
        /// Clears expired delivery data without waiting, then snapshots every open handler with
        /// capturedAt set to the day start so the regular-day branch applies.
        /// </summary>
        public static void Daily()
        {
            long day = DateMgr.Game.GetDayStartTime();
            WandengComponent wandeng = WandengComponent.Instance;
            if (wandeng?.Data != null) wandeng.Data.ClearExpired(DateMgr.Game.Now).Coroutine();
            foreach (Theme_Wandeng handler in Handlers()) Snapshot(handler, day, day);
        }

        /// <summary>
        /// Only the master legion entity acts. The guard authority is updated first, so each event
        /// carries the token just issued on a join, and a departure is recorded before any event is
        /// sent.
        /// </summary>
        public static void Member(Legion legion, string guid, bool joined)
        {
            if (!legion.IsMaster) return;
            long at = DateMgr.Game.Now;
            long day = DateMgr.Game.GetDayStartTime();
            LegionMember member = joined ? legion.GetMember(guid) : null;
            DData authority = WandengLegionService.MemberChanged(legion, guid,
                member?.JoinTime ?? 0, day, at, joined);
            if (!joined) WandengLegionService.Departed(guid, at);
            foreach (Theme_Wandeng handler in Handlers())
            {
                // On the opening day, a legion created at this very moment gets its first snapshot
                // before the member event.
                if (joined && day == App.OpenDayTime && legion.Profile.CreateTime == at)
                {
                    Snapshot(handler, day, at);
                }
                // A fresh eventId per handler gives every event its own delivery key, so repeated
                // joins or leaves of one guid are never merged. oldLegion or newLegion is empty on
                // the side that does not apply.
                DData args = new("id", handler.ID, "start", handler.StartTime, "end", handler.EndTime,
                    "day", day, "guid", guid, "oldLegion", joined ? "" : legion.Guid,
                    "newLegion", joined ? legion.Guid : "", "joinTime", member?.JoinTime ?? 0, "at", at,
                    "eventId", IdGenerater.GenerateId().ToString(),
                    "newServerFirstDay", day == App.OpenDayTime,
                    "graceSeconds", WandengSettings.NewServerGraceSeconds, "name", legion.Name,
                    "dist", member?.Dist ?? RadixHelper.AppId(RadixHelper.UID(guid)),
                    "token", authority.QueryString("token"));
                SendMemberEvent(MemberOpcode, args).Coroutine();
            }
        }

        /// <summary>
        /// Throws when legion data is not initialized. Snapshot keys are built from id, start, day
        /// and legion, so resending a day's snapshot reuses one delivery record; member keys end in
        /// eventId. Register receives snapshotAt for snapshots and at for member events.
        /// </summary>
        internal static async ETTask<DData> SendMemberEvent(ushort msgId, DData args)
        {
            WandengComponent self = WandengComponent.Instance;
            if (self == null || !self.Initialized) throw new System.InvalidOperationException("万灯军团数据尚未初始化");
            bool snapshot = msgId == SnapshotOpcode;
            string key = snapshot
                ? "snapshot:" + args.QueryInt("id") + ":" + args.QueryLong("start") + ":" + args.QueryLong("day") + ":" + args.QueryString("legion")
                : "member:" + args.QueryInt("id") + ":" + args.QueryLong("start") + ":" + args.QueryString("eventId");
            long at = args.QueryLong(snapshot ? "snapshotAt" : "at");
            self.Data.Delivery.Register(key, msgId, args, at);
            return await Deliver(key);
        }

        /// <summary>
        /// A completed record returns its stored result without sending. Otherwise callers for the
        /// same key share one TaskCompletionSource in self.Sending, so at most one DeliverOnce runs
        /// per key, and each caller gets its own copy of the result.
        /// </summary>
        public static async ETTask<DData> Deliver(string key)
        {
            WandengComponent self = WandengComponent.Instance;
            if (self == null || !self.Initialized) return new DData("accepted", false, "reason", "legion_data_not_ready");
            DData record = self.Data.Delivery.Get(key);
            if (record == null) return new DData("accepted", false, "reason", "missing_delivery");
            DData complete = record.QueryData("result");
            if (complete != null) return WandengSettings.Copy(complete);
            System.Threading.Tasks.TaskCompletionSource<DData> sending;
            if (!self.Sending.TryGetValue(key, out sending))
            {
                sending = new System.Threading.Tasks.TaskCompletionSource<DData>();
                self.Sending.Add(key, sending);
                DeliverOnce(self, key, record, sending).Coroutine();
            }
            return WandengSettings.Copy(await sending.Task);
        }

        /// <summary>
        /// The record is saved before sending. Only an accepted result completes it; a rejected one
        /// is returned to waiters but leaves the record pending, so a later Deliver tries again.
        /// The Sending entry is removed before the task completes, so a waiter that calls Deliver
        /// again starts a new attempt, and an exception reaches every waiter.
        /// </summary>
        private static async ETVoid DeliverOnce(WandengComponent self, string key, DData record, System.Threading.Tasks.TaskCompletionSource<DData> sending)
        {
            WandengDeliveryData data = self.Data.Delivery;
            try
            {
                await data.Save(key);
                ushort msgId = (ushort)record.QueryInt("msgId");
                DData args = WandengSettings.Copy(record.QueryData("args"));
                DData result;
                if (msgId == WinOpcode)
                {
                    // Win messages go to the zone chosen by start unless its Id differs from the
                    // proof's zoneId; then the proof's zone is used.
                    int proofZone = args.QueryData("proof").QueryInt("zoneId");
                    CrossServerConfig zone = App.GameServerConfig.GetZoneServer(record.QueryLong("start"));
                    if (zone == null || zone.Id != proofZone) zone = CrossServerConfigCategory.Instance.Get(proofZone);
                    result = await Api.Zone.SendZone(zone, msgId, args);
                }
                else
                {
                    result = await Send(record.QueryInt("id"), record.QueryLong("start"), msgId, args);
                }
                if (WandengService.Accepted(result)) await data.Complete(key, result, msgId == WinOpcode);
                else Log.Warning("万灯关键通知暂未完成：" + key + "，原因：" + result?.QueryString("reason"));
                self.Sending.Remove(key);
                sending.TrySetResult(result);
            }
            catch (System.Exception e)
            {
                self.Sending.Remove(key);
                sending.TrySetException(e);
            }
        }

        /// <summary>
        /// Collects receipts and in-flight sends for this id and start that happened before
        /// through; any failure among them rejects the fence. Pending records with no send in
        /// progress are not awaited, so the check runs again after waiting, and once more after the
        /// send, because events can arrive meanwhile; the fence reply is then dropped.
        /// </summary>
        public static async ETTask<DData> Fence(DData args)
        {
            int id = args.QueryInt("id");
            long start = args.QueryLong("start");
            long through = args.QueryLong("through");
            WandengComponent self = WandengComponent.Instance;
            if (self == null || !self.Initialized) return new DData("accepted", false, "reason", "legion_data_not_ready");
            System.Collections.Generic.List<System.Threading.Tasks.Task> waits = new();
            foreach (Receipt receipt in Pending)
            {
                if (receipt.Id == id && receipt.Start == start && receipt.ReceivedAt < through) waits.Add(receipt.Done.Task);
            }
            foreach (System.Collections.Generic.KeyValuePair<string, DData> pair in self.Data.Delivery.Pending)
            {
                DData record = pair.Value;
                if (!NeedsFence(record, id, start, through)
                    || !self.Sending.TryGetValue(pair.Key, out var sending)) continue;
                waits.Add(sending.Task);
            }
            try
            {
                if (waits.Count > 0) await System.Threading.Tasks.Task.WhenAll(waits);
            }
            catch (System.Exception)
            {
                return new DData("accepted", false, "reason", "pending_member_events");
            }
            if (HasPending(self, id, start, through))
            {
                return new("accepted", false, "reason", "pending_member_events");
            }
            DData fence = await Send(id, start, FenceOpcode,
                new DData("through", through, "dist", App.DistId));
            if (HasPending(self, id, start, through))
            {
                return new("accepted", false, "reason", "pending_member_events");
            }
            return fence;
        }

        /// <summary>
        /// Applies the same criteria as Fence without waiting, answering whether anything earlier
        /// than through is still open.
        /// </summary>
        private static bool HasPending(WandengComponent self, int id, long start, long through)
        {
            foreach (Receipt receipt in Pending)
            {
                if (receipt.Id == id && receipt.Start == start && receipt.ReceivedAt < through) return true;
            }
            foreach (DData record in self.Data.Delivery.Pending.Values)
            {
                if (NeedsFence(record, id, start, through)) return true;
            }
            return false;
        }

        /// <summary>
        /// A record holds the fence only if id and start match and its time is before through: with
        /// through 1000, time 999 counts and 1000 does not. Win records whose proof reason is
        /// "other_zone" with no contribution added never hold it.
        /// </summary>
        private static bool NeedsFence(DData record, int id, long start, long through)
        {
            if (record.QueryInt("id") != id || record.QueryLong("start") != start || record.QueryLong("at") >= through) return false;
            if (record.QueryInt("msgId") == WinOpcode)
            {
                DData proof = record.QueryData("args")?.QueryData("proof");
                if (proof != null && !proof.QueryBoolean("contributionAdded")
                    && proof.QueryString("reason") == "other_zone") return false;
            }
            return true;
        }
    }
}
