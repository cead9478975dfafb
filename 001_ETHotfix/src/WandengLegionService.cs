/*
 * Decides on the server that owns a legion whether a guard win counts for one member, and keeps
 * the per-member identity tokens that decision relies on. Tokens live in the legion profile under
 * "wdGuardAuthority": SetIdentity issues the legion guid plus a rising sequence, MemberChanged
 * updates them on joins and leaves, and GetMemberIdentity returns or reissues them. Confirm
 * validates a request, works out forfeiture from recorded departures, and lets ConfirmBattle build
 * a proof and register its win delivery. It then awaits that delivery through
 * WandengGameBridge.Deliver. ContributionReason checks timing, the token and the daily roster
 * written by WandengGameBridge.Snapshot.
 */
using ETModel;

namespace ETHotfix
{
    public static class WandengLegionService
    {
        /// <summary>
        /// Runs without awaiting anything. A pending join or a non-master legion yields
        /// "no_legion"; otherwise GetMemberIdentity may issue and save a new token before
        /// answering.
        /// </summary>
        public static async ETTask<DData> GetIdentity(DData args)
        {
            if (!ValidRequest(args)) return Reject("invalid_confirmation");
            string guid = args.QueryString("guid");
            string legionGuid = args.QueryString("legion");
            if (RadixHelper.AppId(legionGuid) != App.AppId) return Reject("wrong_legion_server");
            Legion master = GetMaster(legionGuid);
            LegionMember member = master?.GetMember(guid);
            if (member == null || member.GetBoolean("wdJoinPending", false)) return Reject("no_legion");
            return GetMemberIdentity(master, guid, member.JoinTime);
        }

        /// <summary>
        /// The zoneMismatch flag is written into the caller's args so ConfirmBattle can mark the
        /// proof "other_zone". quitAt is the later of the recorded departure and the request's
        /// value; it forfeits when it falls in [day, day + 72000). Example: a departure at day +
        /// 3600 forfeits, at day + 72000 it does not.
        /// </summary>
        public static async ETTask<DData> Confirm(DData args)
        {
            WandengComponent self = WandengComponent.Instance;
            if (self == null || !self.Initialized) return Reject("legion_data_not_ready");
            if (!ValidRequest(args)) return Reject("invalid_confirmation");
            string guid = args.QueryString("guid");
            string legionGuid = args.QueryString("legion");
            long day = args.QueryLong("day");
            if (RadixHelper.AppId(legionGuid) != App.AppId) return Reject("wrong_legion_server");
            if (string.IsNullOrEmpty(args.QueryString("battleId"))) return Reject("invalid_confirmation");
            CrossServerConfig zone = CrossServerConfigCategory.Instance.Get(args.QueryInt("zoneId"));
            CrossServerConfig battleZone = App.GameServerConfig.GetZoneServer(args.QueryLong("start"));
            if (zone == null || battleZone == null) return Reject("invalid_confirmation_zone");
            args.SetBoolean("zoneMismatch", zone.Id != battleZone.Id);
            long quitAt = System.Math.Max(self.Data.Departures.GetLong(guid), args.QueryLong("quitAt"));
            bool forfeited = quitAt >= day && quitAt < day + 72000;
            DData proof = ConfirmBattle(self.Data, GetMaster(legionGuid), args, DateMgr.Game.Now,
                day == App.OpenDayTime, WandengSettings.NewServerGraceSeconds, forfeited);
            // Rejected proofs return without delivery. Accepted proofs, even those marked
            // "other_zone" or without contribution, wait for the registered win delivery, and the
            // zone's reply is attached as "zoneResult".
            if (!WandengService.Accepted(proof)) return proof;
            string key = WandengGameData.GetConfirmationKey(proof.QueryInt("id"), proof.QueryLong("start"),
                proof.QueryString("battleId"));
            DData guard = await WandengGameBridge.Deliver(key);
            if (!WandengService.Accepted(guard)) return guard ?? Reject("guard_delivery_pending");
            DData result = WandengSettings.Copy(proof);
            result.SetData("zoneResult", WandengSettings.Copy(guard));
            return result;
        }

        /// <summary>
        /// at must lie in [day, day + 86400), and on a join joinTime must lie in [0, at]. A join
        /// issues a new token and marks the entry active. A leave keeps the token but marks it
        /// inactive and records forfeitedDay and leftAt, which makes ContributionReason answer
        /// "left_legion" for that day. The edited state is written back and saved without waiting.
        /// </summary>
        public static DData MemberChanged(Legion legion, string guid, long joinTime,
            long day, long at, bool joined)
        {
            if (legion == null || !legion.IsMaster) throw new System.InvalidOperationException("万灯确认只能使用军团主实体");
            if (string.IsNullOrEmpty(guid) || day <= 0 || at < day || at >= day + 86400
                || (joined && (joinTime < 0 || joinTime > at))) return Reject("invalid_member_change");
            DData state = WandengSettings.Copy(legion.Profile.GetData("wdGuardAuthority"));
            DData members = GetMap(state, "members");
            DData member = members.QueryData(guid) ?? new DData();
            if (joined) SetIdentity(legion, state, member, joinTime);
            else
            {
                member.SetBoolean("active", false);
                member.SetLong("forfeitedDay", day);
                member.SetLong("leftAt", at);
            }
            members.SetData(guid, member);
            legion.Profile.SetData("wdGuardAuthority", state);
            legion.SaveAsync().Coroutine();
            return Identity(legion, member);
        }

        // Snapshot 和确认共用这个授权路径，避免一个队长从本地投影重新拼身份。
        public static DData GetMemberIdentity(Legion legion, string guid, long joinTime)
        {
            // A missing, inactive or tokenless entry, or one with a different joinTime, gets a new
            // token; an inactive entry is reactivated here.
            if (legion == null || !legion.IsMaster) throw new System.InvalidOperationException("万灯确认只能使用军团主实体");
            if (string.IsNullOrEmpty(guid) || joinTime < 0) return Reject("invalid_member");
            DData state = WandengSettings.Copy(legion.Profile.GetData("wdGuardAuthority"));
            DData members = GetMap(state, "members");
            DData member = members.QueryData(guid);
            if (member == null || !member.QueryBoolean("active") || member.QueryLong("joinTime") != joinTime
                || string.IsNullOrEmpty(member.QueryString("token")))
            {
                member ??= new DData();
                SetIdentity(legion, state, member, joinTime);
                members.SetData(guid, member);
                legion.Profile.SetData("wdGuardAuthority", state);
                legion.SaveAsync().Coroutine();
            }
            return Identity(legion, member);
        }

        /// <summary>
        /// Stores the departure time in the shared Departures data that Confirm later reads for
        /// quitAt; throws on a bad guid, a non-positive time or uninitialized data.
        /// </summary>
        public static void Departed(string guid, long at)
        {
            if (string.IsNullOrEmpty(guid) || at <= 0) throw new System.ArgumentException("万灯退出记录无效");
            WandengComponent self = WandengComponent.Instance;
            if (self == null || !self.Initialized) throw new System.InvalidOperationException("万灯军团数据尚未初始化");
            self.Data.Departures.Record(guid, at);
        }

        /// <summary>
        /// Confirmations are keyed by id, start and battleId. A repeat with identical fields
        /// returns the stored proof flagged duplicate, and differing fields give "battle_conflict".
        /// A new proof starts as "no_legion" with joinTime -1 when the member is absent or pending;
        /// contribution is clamped to at least 0, and the win is registered with confirmedAt as its
        /// time.
        /// </summary>
        private static DData ConfirmBattle(WandengGameData data, Legion legion, DData args,
            long now, bool newServerFirstDay, int graceSeconds, bool forfeited)
        {
            int id = args.QueryInt("id"); int zone = args.QueryInt("zoneId");
            long start = args.QueryLong("start"); long end = args.QueryLong("end");
            long day = args.QueryLong("day"); string guid = args.QueryString("guid");
            string battleId = args.QueryString("battleId"); string token = args.QueryString("token", string.Empty);
            // day + 86400 <= start rejects a day that ends before the activity opens, and day >=
            // end a day after it closes.
            if (id <= 0 || zone <= 0 || start <= 0 || end <= start || day <= 0 || day + 86400 <= start || day >= end
                || string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(battleId) || now < day || graceSeconds < 0)
                return Reject("invalid_confirmation");
            string key = WandengGameData.GetConfirmationKey(id, start, battleId);
            DData existing = data.Delivery.Get(key)?.QueryData("args")?.QueryData("proof");
            if (existing != null)
            {
                if (!SameBattle(existing, args)) return Reject("battle_conflict");
                DData response = WandengSettings.Copy(existing);
                response.SetBoolean("duplicate", true);
                return response;
            }
            LegionMember member = legion == null ? null : legion.GetMember(guid);
            if (member != null && member.GetBoolean("wdJoinPending", false)) member = null;
            DData proof = new("accepted", true,
                "duplicate", false, "contributionAdded", false, "reason", "no_legion",
                "id", id, "start", start, "end", end, "day", day, "zoneId", zone, "guid", guid,
                "legion", args.QueryString("legion"), "battleId", battleId, "token", token,
                "joinTime", member?.JoinTime ?? -1L, "confirmedAt", now,
                "eligibleAt", 0L, "snapshotAt", 0L);
            proof.SetInt("contribution", System.Math.Max(0, args.QueryInt("contribution")));
            if (args.QueryBoolean("zoneMismatch")) proof.SetString("reason", "other_zone");
            else if (legion != null)
            {
                string reason = ContributionReason(legion, proof, newServerFirstDay, graceSeconds, forfeited);
                proof.SetString("reason", reason);
                proof.SetBoolean("contributionAdded", reason.Length == 0);
            }
            data.Delivery.Register(key, WandengGameBridge.WinOpcode, ConfirmationRequest(proof), now);
            return proof;
        }

        /// <summary>
        /// Checks run in order and the first failure is the reason; an empty string means the
        /// contribution counts. snapshotAt and eligibleAt are written into the proof along the way.
        /// </summary>
        private static string ContributionReason(Legion legion, DData proof, bool newServerFirstDay,
            int graceSeconds, bool forfeited)
        {
            int id = proof.QueryInt("id"); long start = proof.QueryLong("start"); long end = proof.QueryLong("end");
            long day = proof.QueryLong("day"); long confirmedAt = proof.QueryLong("confirmedAt");
            long joinTime = proof.QueryLong("joinTime"); string guid = proof.QueryString("guid");
            string token = proof.QueryString("token");
            DData identity = legion.Profile.GetData("wdGuardAuthority")?.QueryData("members")?.QueryData(guid);
            DData record = legion.Profile.GetData("wdSnapshots")?.QueryData(id + ":" + start);
            if (confirmedAt < start) return "activity_not_open";
            if (confirmedAt >= end) return "activity_ended";
            if (confirmedAt >= day + 72000) return "after_cutoff";
            if (joinTime < 0) return "no_legion";
            if (forfeited || identity?.QueryLong("forfeitedDay") == day) return "left_legion";
            if (identity == null || !identity.QueryBoolean("active") || string.IsNullOrEmpty(token)
                || identity.QueryString("token") != token
                || identity.QueryLong("joinTime") != joinTime) return "membership_changed";
            if (record == null || record.QueryLong("day") != day || record.QueryString("legion") != legion.Guid
                || record.QueryInt("id") != id || record.QueryLong("start") != start) return "missing_daily_snapshot";
            long snapshotAt = record.QueryLong("snapshotAt");
            proof.SetLong("snapshotAt", snapshotAt);
            // On regular days the snapshot must be taken exactly at day start; on the opening day
            // any time in [day, day + 72000) is allowed.
            if (snapshotAt < day || snapshotAt >= day + 72000
                || (!newServerFirstDay && snapshotAt != day)
                || record.QueryData("members") == null) return "missing_daily_snapshot";
            DData member = record.QueryData("members").QueryData(guid);
            long eligibleAt;
            if (member != null)
            {
                string snapshotToken = member.QueryString("token");
                if (member.QueryLong("joinTime") != joinTime || snapshotToken != token) return "not_in_daily_roster";
                eligibleAt = snapshotAt;
            }
            else if (!newServerFirstDay || joinTime < snapshotAt) return "not_in_daily_roster";
            else eligibleAt = checked(joinTime + graceSeconds);
            proof.SetLong("eligibleAt", eligibleAt);
            if (confirmedAt < eligibleAt) return "grace_pending";
            return string.Empty;
        }

        /// <summary>
        /// The sequence is per legion and only grows, so each issued token differs from earlier
        /// ones; callers must write state back to the profile for it to persist.
        /// </summary>
        private static void SetIdentity(Legion legion, DData state, DData member, long joinTime)
        {
            long sequence = checked(state.QueryLong("sequence") + 1);
            state.SetLong("sequence", sequence);
            member.SetString("token", legion.Guid + ":" + sequence);
            member.SetLong("joinTime", joinTime);
            member.SetBoolean("active", true);
        }

        private static DData Identity(Legion legion, DData member) =>
            new("accepted", true, "legion", legion.Guid, "token", member.QueryString("token"),
                "joinTime", member.QueryLong("joinTime"), "active", member.QueryBoolean("active"));

        /// <summary>
        /// day must equal its own day start under DateMgr and must overlap the activity window
        /// [start, end).
        /// </summary>
        private static bool ValidRequest(DData args)
        {
            if (args == null) return false;
            long start = args.QueryLong("start"); long end = args.QueryLong("end"); long day = args.QueryLong("day");
            return !string.IsNullOrEmpty(args.QueryString("guid")) && !string.IsNullOrEmpty(args.QueryString("legion"))
                && args.QueryInt("id") > 0
                && start > 0 && end > start && day > 0 && DateMgr.Game.GetDayStartTime(day) == day
                && day + 86400 > start && day < end;
        }

        private static Legion GetMaster(string guid)
        {
            Legion legion = LegionComponent.Instance?.GetLegion(guid);
            return legion != null && legion.IsMaster ? legion : null;
        }

        private static bool SameBattle(DData proof, DData args)
        {
            return proof.QueryInt("id") == args.QueryInt("id")
                && proof.QueryLong("start") == args.QueryLong("start")
                && proof.QueryInt("zoneId") == args.QueryInt("zoneId")
                && proof.QueryLong("end") == args.QueryLong("end")
                && proof.QueryLong("day") == args.QueryLong("day")
                && proof.QueryString("battleId") == args.QueryString("battleId")
                && proof.QueryString("guid") == args.QueryString("guid")
                && proof.QueryString("legion") == args.QueryString("legion")
                && proof.QueryString("token", string.Empty) == args.QueryString("token", string.Empty);
        }

        /// <summary>
        /// Builds the args stored with a win delivery; DeliverOnce, NeedsFence and ConfirmBattle
        /// all read the proof back from its "proof" entry.
        /// </summary>
        public static DData ConfirmationRequest(DData proof) =>
            new("id", proof.QueryInt("id"), "start", proof.QueryLong("start"),
                "end", proof.QueryLong("end"), "day", proof.QueryLong("day"),
                "confirmedAt", proof.QueryLong("confirmedAt"),
                "proof", WandengSettings.Copy(proof));

        /// <summary>
        /// A missing map is created and attached to owner, so writes through the returned map land
        /// in owner.
        /// </summary>
        private static DData GetMap(DData owner, string key)
        {
            DData result = owner.QueryData(key);
            if (result == null) { result = new DData(); owner.SetData(key, result); }
            return result;
        }

        private static DData Reject(string reason) => new("accepted", false, "reason", reason);
    }
}
