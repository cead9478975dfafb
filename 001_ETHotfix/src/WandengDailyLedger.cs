/*
 * Keeps a per-day ledger for the Wandeng activity inside the period's ledger state, under "days"
 * keyed by the day's start second. EnsureDay must run first, because every other day operation
 * goes through RequireDay and throws on a missing day. Snapshot, MemberChanged,
 * RecordHistoricalMemberChange and ReconcileSnapshotMembership build each role's legion membership
 * and eligibility. RecordConfirmedWin then counts wins and adds contribution only for eligible
 * roles. Freeze, allowed only at or after the cutoff, turns legion totals into box qualities and
 * hands out boxes, which ClaimBox later resolves by a weighted roll; each method that changes the
 * ledger calls period.SetDirty.
 */
using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    public static class WandengDailyLedger
    {
        /// <summary>
        /// Returns the later of the two times, because a legion cannot be snapshotted before it
        /// exists or before the activity starts; for example, createdAt 1000 and startedAt 500 give
        /// 1000.
        /// </summary>
        public static long FirstSnapshotTime(long legionCreatedAt, long activityStartedAt)
        {
            return Math.Max(legionCreatedAt, activityStartedAt);
        }

        public static DData EnsureDay(WandengData period, long day, long cutoff, long expire, int dailyWins)
        {
            // Requires day < cutoff < day + 86400 and expire > cutoff, so the cutoff falls inside
            // the same 24-hour day; for example, day 86400 allows cutoffs 86401 to 172799.
            if (day <= 0 || cutoff <= day || cutoff >= day + 86400 || expire <= cutoff || dailyWins <= 0)
            {
                throw new ArgumentException("万灯日账时间或每日胜利上限不合法");
            }
            DData days = period.GetLedgerState().QueryData("days");
            // An existing day is reported as a duplicate and is left unchanged, even when the new
            // cutoff, expire or limit differ from the stored ones.
            if (days != null && days.ContainsKey(day.ToString()))
            {
                return Accepted(true);
            }
            DData map = GetMap(period.GetLedgerState(), "days");
            // The day record holds its bounds and win limit, plus the three maps the later steps
            // fill: roles by guid, legions by id and boxes by guid.
            map.SetData(day.ToString(), new DData("day", day, "cutoff", cutoff, "expire", expire, "limit", dailyWins,
                "roles", new DData(), "legions", new DData(), "boxes", new DData()));
            period.SetDirty();
            return Accepted(false);
        }

        public static DData Snapshot(WandengData period, long day, string legion, long snapshotAt, bool newServerFirstDay, DData members)
        {
            DData d = RequireDay(period, day);
            // The snapshot time must lie in [day, cutoff); outside a new server's first day it
            // must equal the day start exactly, which makes it a midnight snapshot.
            if (string.IsNullOrEmpty(legion) || members == null || snapshotAt < day || snapshotAt >= d.QueryLong("cutoff", 0L) ||
                (!newServerFirstDay && snapshotAt != day))
            {
                return Rejected("invalid_snapshot");
            }
            DData old = d.QueryData("legions").QueryData(legion);
            // A legion snapshotted already returns a duplicate before the frozen check, so
            // repeating the call after Freeze still succeeds as a duplicate.
            if (old != null && old.QueryBoolean("snapshotTaken", false)) return Accepted(true);
            if (d.QueryBoolean("frozen", false)) return Rejected("frozen");
            // Every member is checked before anything is written, so one bad entry (empty key,
            // non-DData value, negative version, or joinTime after the snapshot) leaves the day
            // untouched.
            foreach (KeyValuePair<string, object> pair in members)
            {
                DData s = pair.Value as DData;
                if (string.IsNullOrEmpty(pair.Key) || s == null || s.QueryLong("version", 0L) < 0L || s.QueryLong("joinTime", 0L) > snapshotAt)
                {
                    return Rejected("invalid_member");
                }
            }
            DData map = GetMap(d.QueryData("legions"), legion);
            map.SetBoolean("snapshotTaken", true);
            map.SetLong("snapshotAt", snapshotAt);
            map.SetBoolean("firstDay", newServerFirstDay);
            map.SetData("snapshotMembers", Clone(members));
            foreach (KeyValuePair<string, object> pair in members)
            {
                DData s = (DData)pair.Value;
                DData role = GetMap(d.QueryData("roles"), pair.Key);
                // The snapshot always leaves a history entry for this version, even when the
                // role's current membership is not replaced below.
                RecordMembership(role, legion, s.QueryLong("joinTime", 0L), s.QueryLong("version", 0L), snapshotAt,
                    s.QueryString("token", null));
                // The current membership is replaced only by a newer version, or by the same
                // version with the same legion, joinTime and non-empty token, so a later
                // MemberChanged result is never rolled back by a snapshot.
                if (!role.ContainsKey("version") || s.QueryLong("version", 0L) > role.QueryLong("version", 0L) ||
                    s.QueryLong("version", 0L) == role.QueryLong("version", 0L) &&
                    role.QueryString("legion", null) == legion && role.QueryLong("joinTime", 0L) == s.QueryLong("joinTime", 0L) &&
                    SameToken(role, s))
                {
                    SetMembership(role, legion, s.QueryLong("joinTime", 0L), s.QueryLong("version", 0L), snapshotAt,
                        s.QueryString("token", null));
                }
                // A role that has not forfeited gains eligibility here if it has none, or if it
                // holds only first-day grace for this same legion; the snapshot then replaces the
                // grace with eligibility from snapshotAt.
                if (!role.QueryBoolean("forfeited", false) && (string.IsNullOrEmpty(role.QueryString("eligibleLegion", null)) ||
                    (role.QueryString("eligibleLegion", null) == legion && role.QueryString("source", null) == "first_day_grace")))
                {
                    SetEligibility(role, legion, snapshotAt, newServerFirstDay ? "first_snapshot" : "midnight_snapshot");
                    role.SetLong("snapshotAt", snapshotAt);
                }
            }
            period.SetDirty();
            return Accepted(false);
        }

        public static DData MemberChanged(WandengData period, long day, string guid, string oldLegion, string newLegion,
            long joinTime, long changedAt, long version, bool newServerFirstDay, int graceSeconds, string token = null)
        {
            DData d = RequireDay(period, day);
            // The change must fall within the day's 24 hours, even after the cutoff, and a join
            // cannot be dated after the change.
            if (string.IsNullOrEmpty(guid) || changedAt < day || changedAt >= day + 86400 || version < 0L || graceSeconds < 0 ||
                (!string.IsNullOrEmpty(newLegion) && joinTime > changedAt))
            {
                return Rejected("invalid_member_change");
            }
            DData role = GetMap(d.QueryData("roles"), guid);
            // Versions must rise for each role; a version equal to or below the stored one is
            // treated as a replay and changes nothing.
            if (role.ContainsKey("version") && version <= role.QueryLong("version", 0L)) return Accepted(true);
            oldLegion = oldLegion ?? string.Empty;
            newLegion = newLegion ?? string.Empty;
            bool beforeCutoff = changedAt < d.QueryLong("cutoff", 0L);
            // The first change at or after the cutoff records the legion the role held at the
            // cutoff; later changes keep that value, and Freeze compares against it.
            if (!beforeCutoff && !role.ContainsKey("cutoffLegion")) role.SetString("cutoffLegion", oldLegion);
            // Current membership is always updated, even after the cutoff or once frozen; only the
            // forfeit and grace rules below depend on timing.
            SetMembership(role, newLegion, joinTime, version, changedAt, token);
            if (beforeCutoff && !d.QueryBoolean("frozen", false))
            {
                // Leaving or switching away from a legion before the cutoff forfeits the day; only
                // the first forfeit's time, version and legion are kept.
                if (oldLegion.Length > 0 && oldLegion != newLegion && !role.QueryBoolean("forfeited", false))
                {
                    role.SetBoolean("forfeited", true);
                    role.SetString("invalidReason", "left_legion");
                    role.SetLong("forfeitedAt", changedAt);
                    role.SetLong("forfeitedVersion", version);
                    role.SetString("forfeitedLegion", oldLegion);
                }
                else if (newServerFirstDay && newLegion.Length > 0 && !role.QueryBoolean("forfeited", false) &&
                    string.IsNullOrEmpty(role.QueryString("eligibleLegion", null)))
                {
                    SetEligibility(role, newLegion, checked(joinTime + graceSeconds), "first_day_grace");
                }
            }
            period.SetDirty();
            return Accepted(false);
        }

        /// <summary>
        /// Brings midnight snapshot versions in line with the member's own history for every
        /// unfrozen day on which the role appears.
        /// </summary>
        public static void ReconcileSnapshotMembership(WandengData period, string guid, DData memberHistory)
        {
            DData days = period.GetLedgerState().QueryData("days");
            if (days == null || memberHistory == null || string.IsNullOrEmpty(guid)) return;
            bool changed = false;
            foreach (KeyValuePair<string, object> dayPair in days)
            {
                DData d = (DData)dayPair.Value;
                if (d.QueryBoolean("frozen", false)) continue;
                long day = d.QueryLong("day", 0L);
                DData role = d.QueryData("roles").QueryData(guid);
                if (role == null) continue;
                DData newest = null;
                foreach (KeyValuePair<string, object> memberPair in memberHistory)
                {
                    DData member = (DData)memberPair.Value;
                    // Only history entries dated before the day's start count, since a midnight
                    // snapshot shows the state at that moment; ties on changedAt go to the higher
                    // version.
                    if (member.QueryLong("changedAt", 0L) >= day) continue;
                    if (newest == null || member.QueryLong("changedAt", 0L) > newest.QueryLong("changedAt", 0L) ||
                        (member.QueryLong("changedAt", 0L) == newest.QueryLong("changedAt", 0L) &&
                        member.QueryLong("version", 0L) > newest.QueryLong("version", 0L))) newest = member;
                }
                if (newest == null || string.IsNullOrEmpty(newest.QueryString("legion", null))) continue;
                string legion = newest.QueryString("legion", null);
                DData legionData = d.QueryData("legions").QueryData(legion);
                DData snap = legionData?.QueryData("snapshotMembers")?.QueryData(guid);
                // Only a midnight snapshot (not first day, taken exactly at the day start) that
                // lists this guid with the same joinTime and token is corrected.
                if (legionData == null || !legionData.QueryBoolean("snapshotTaken", false) ||
                    legionData.QueryBoolean("firstDay", false) || legionData.QueryLong("snapshotAt", 0L) != day ||
                    snap == null || snap.QueryLong("joinTime", 0L) != newest.QueryLong("joinTime", 0L) || !SameToken(snap, newest)) continue;
                long snapshotVersion = snap.QueryLong("version", 0L);
                long memberVersion = newest.QueryLong("version", 0L);
                if (snapshotVersion != memberVersion)
                {
                    DData hist = GetMap(role, "membershipHistory");
                    DData startMarker = hist.QueryData(snapshotVersion.ToString());
                    // A history entry under the old snapshot version, dated at the day start with
                    // the same legion and joinTime, is taken as one the snapshot wrote itself and
                    // is removed.
                    bool markerFromSnapshot = startMarker != null &&
                        startMarker.QueryLong("at", 0L) == day &&
                        startMarker.QueryString("legion", null) == legion &&
                        startMarker.QueryLong("joinTime", 0L) == snap.QueryLong("joinTime", 0L);
                    if (markerFromSnapshot)
                    {
                        hist.Remove(snapshotVersion.ToString());
                        // If the role's current membership still comes from that snapshot, it is
                        // moved to the member's version so later version comparisons use the real
                        // value.
                        if (role.QueryLong("version", 0L) == snapshotVersion &&
                            role.QueryString("legion", null) == legion &&
                            role.QueryLong("joinTime", 0L) == snap.QueryLong("joinTime", 0L))
                        {
                            SetMembership(role, legion, snap.QueryLong("joinTime", 0L), memberVersion, day,
                                snap.QueryString("token", null));
                        }
                    }
                    RecordMembership(role, legion, snap.QueryLong("joinTime", 0L), memberVersion, day,
                        snap.QueryString("token", null));
                    // The stored snapshot row takes the member's version, so a later reconcile
                    // pass sees no difference and skips it.
                    snap.SetLong("version", memberVersion);
                    changed = true;
                }
            }
            if (changed) period.SetDirty();
        }

        /// <summary>
        /// Replays a membership change from outside the live version stream, deduplicated by
        /// eventId instead of by version.
        /// </summary>
        public static DData RecordHistoricalMemberChange(WandengData period, long day, string guid, string eventId,
            string oldLegion, string newLegion, long joinTime, long at, string token, bool newServerFirstDay = false,
            int graceSeconds = 0)
        {
            DData d = RequireDay(period, day);
            if (string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(eventId) || at < day || at >= day + 86400 || graceSeconds < 0 ||
                (!string.IsNullOrEmpty(newLegion) && joinTime > at))
            {
                return Rejected("invalid_member_change");
            }
            // On a frozen day the call is accepted but records nothing, not even the event id.
            if (d.QueryBoolean("frozen", false)) return Accepted(false);
            DData role = GetMap(d.QueryData("roles"), guid);
            DData events = GetMap(role, "historicalMemberEvents");
            if (events.ContainsKey(eventId)) return Accepted(true);
            events.SetData(eventId, new DData("oldLegion", oldLegion ?? string.Empty, "newLegion", newLegion ?? string.Empty,
                "joinTime", joinTime, "at", at, "token", token ?? string.Empty,
                "newServerFirstDay", newServerFirstDay, "graceSeconds", graceSeconds));
            // The earliest leave before the cutoff wins: an event earlier than a stored forfeit
            // moves forfeitedAt back, and forfeitedVersion 0 marks the forfeit as coming from
            // history, which RecordConfirmedWin checks.
            if (!string.IsNullOrEmpty(oldLegion) && oldLegion != newLegion && at < d.QueryLong("cutoff", 0L) &&
                (!role.QueryBoolean("forfeited", false) || at < role.QueryLong("forfeitedAt", 0L)))
            {
                role.SetBoolean("forfeited", true);
                role.SetString("invalidReason", "left_legion");
                role.SetLong("forfeitedAt", at);
                role.SetLong("forfeitedVersion", 0L);
                role.SetString("forfeitedLegion", oldLegion);
            }
            else if (newServerFirstDay && !string.IsNullOrEmpty(newLegion) && at < d.QueryLong("cutoff", 0L) &&
                !role.QueryBoolean("forfeited", false) && string.IsNullOrEmpty(role.QueryString("eligibleLegion", null)))
            {
                SetEligibility(role, newLegion, checked(joinTime + graceSeconds), "first_day_grace");
                // Unlike MemberChanged, a historical first-day grace also sets the cutoff legion
                // to the joined legion.
                role.SetString("cutoffLegion", newLegion);
            }
            period.SetDirty();
            return Accepted(false);
        }

        public static DData RecordConfirmedWin(WandengData period, long day, DData proof)
        {
            DData d = RequireDay(period, day);
            // Only confirmed proofs for this same day, carrying a guid and battleId and not
            // confirmed before the day start, are considered; anything else is rejected without
            // counting a win.
            if (proof == null || !proof.QueryBoolean("accepted", false) || proof.QueryLong("day", 0L) != day ||
                proof.QueryLong("confirmedAt", 0L) < day || string.IsNullOrEmpty(proof.QueryString("guid", null)) ||
                string.IsNullOrEmpty(proof.QueryString("battleId", null)))
            {
                return Rejected("invalid_confirmation");
            }
            string guid = proof.QueryString("guid", null);
            string battleId = proof.QueryString("battleId", null);
            string legion = proof.QueryString("legion", null);
            DData role = GetMap(d.QueryData("roles"), guid);
            // A battle already recorded returns its stored result marked as a duplicate, so wins
            // and contribution are never counted twice.
            DData prior = role.QueryData("battles")?.QueryData(battleId);
            if (prior != null)
            {
                DData duplicate = Clone(prior);
                duplicate.SetBoolean("duplicate", true);
                return duplicate;
            }
            // The limit applies to all counted wins, including ones that add no contribution; for
            // example, with limit 3 a fourth battle is rejected.
            if (role.QueryInt("wins", 0) >= d.QueryInt("limit", 0))
            {
                return Rejected("daily_limit");
            }
            // Any non-empty reason blocks contribution; without contributionAdded the proof's
            // reason is kept, and an empty one becomes "not_authorized".
            string reason = proof.QueryString("reason", "not_authorized");
            if (proof.QueryBoolean("contributionAdded", false))
            {
                DData l = d.QueryData("legions").QueryData(legion ?? string.Empty);
                // A proof that claims contribution needs the legion's snapshot with the same
                // snapshotAt; if it is missing, the whole win is rejected and not counted.
                if (l == null || !l.QueryBoolean("snapshotTaken", false) || l.QueryLong("snapshotAt", 0L) != proof.QueryLong("snapshotAt", 0L))
                {
                    return Rejected("missing_daily_snapshot");
                }
                long at = proof.QueryLong("confirmedAt", 0L);
                // Wins at or after the cutoff, or on a frozen day, are still counted but add no
                // contribution.
                if (at >= d.QueryLong("cutoff", 0L)) reason = "after_cutoff";
                else if (d.QueryBoolean("frozen", false)) reason = "frozen";
                else
                {
                    // A forfeit before the win blocks contribution. At the same second it blocks
                    // when the forfeit was for another legion or came from history (version 0),
                    // unless a historical exit at that second from the proof's legion with the
                    // proof's token exists.
                    if (role.QueryBoolean("forfeited", false) && (role.QueryLong("forfeitedAt", 0L) < at ||
                        (role.QueryLong("forfeitedAt", 0L) == at && (role.QueryString("forfeitedLegion", null) != legion ||
                        role.QueryLong("forfeitedVersion", 0L) == 0L) && !HasMatchingHistoricalExit(role, proof))))
                    {
                        reason = "left_legion";
                        return CompleteWin(period, d, role, guid, battleId, legion, reason, Math.Max(0, proof.QueryInt("contribution", 0)));
                    }
                    // An empty reason means the contribution counts, unless an eligibility check
                    // below sets a reason.
                    reason = string.Empty;
                    long eligibleAt = role.QueryLong("eligibleAt", 0L);
                    // When the role's eligible legion differs from the proof's legion, a snapshot
                    // row that matches joinTime and token allows the win from snapshotAt; on a
                    // first-day snapshot, a join at or after it uses the proof's eligibleAt.
                    if (role.QueryString("eligibleLegion", null) != legion)
                    {
                        DData snapshotMember = l.QueryData("snapshotMembers")?.QueryData(guid);
                        if (snapshotMember != null && snapshotMember.QueryLong("joinTime", 0L) == proof.QueryLong("joinTime", 0L) && SameToken(snapshotMember, proof)) eligibleAt = l.QueryLong("snapshotAt", 0L);
                        else if (l.QueryBoolean("firstDay", false) && proof.QueryLong("joinTime", 0L) >= l.QueryLong("snapshotAt", 0L)) eligibleAt = proof.QueryLong("eligibleAt", 0L);
                        else reason = "not_in_daily_roster";
                    }
                    // Both the ledger's eligibleAt and the proof's own eligibleAt must have
                    // passed; for example, eligibleAt 1300 and a win at 1200 give "grace_pending".
                    if (reason.Length == 0 && (at < eligibleAt || at < proof.QueryLong("eligibleAt", 0L))) reason = "grace_pending";
                }
            }
            else if (string.IsNullOrEmpty(reason)) reason = "not_authorized";
            return CompleteWin(period, d, role, guid, battleId, legion, reason,
                Math.Max(0, proof.QueryInt("contribution", 0)));
        }
        /// <summary>
        /// Looks for a stored historical event at the proof's confirmation second that leaves the
        /// proof's legion for another, with the same non-empty token.
        /// </summary>
        private static bool HasMatchingHistoricalExit(DData role, DData proof)
        {
            string token = proof.QueryString("token", null);
            string oldLegion = proof.QueryString("legion", null);
            DData events = role.QueryData("historicalMemberEvents");
            if (string.IsNullOrEmpty(token) || events == null) return false;
            foreach (KeyValuePair<string, object> p in events)
            {
                DData e = (DData)p.Value;
                if (e.QueryLong("at", 0L) == proof.QueryLong("confirmedAt", 0L) &&
                    e.QueryString("oldLegion", null) == oldLegion &&
                    e.QueryString("newLegion", null) != oldLegion &&
                    e.QueryString("token", null) == token) return true;
            }
            return false;
        }
        /// <summary>
        /// Counts the win in every case, but adds contribution only when the reason is empty: the
        /// member's share and the total in the legion, plus the role's running sum and its
        /// contributionLegion. Negative contribution arrives clamped to 0.
        /// </summary>
        private static DData CompleteWin(WandengData period, DData data, DData role, string guid, string battleId,
            string legion, string reason, int contribution)
        {
            role.SetInt("wins", role.QueryInt("wins", 0) + 1);
            if (reason.Length == 0)
            {
                DData l = GetMap(data.QueryData("legions"), legion);
                DData contributions = GetMap(l, "contributions");
                contributions.SetInt(guid, contributions.QueryInt(guid, 0) + contribution);
                l.SetLong("total", l.QueryLong("total", 0L) + contribution);
                role.SetInt("contribution", role.QueryInt("contribution", 0) + contribution);
                role.SetString("contributionLegion", legion);
            }
            DData result = Accepted(false);
            result.SetInt("wins", role.QueryInt("wins", 0));
            result.SetInt("contribution", role.QueryInt("contribution", 0));
            result.SetBoolean("contributionAdded", reason.Length == 0);
            result.SetString("reason", reason);
            // The result is saved under the battle id, so RecordConfirmedWin can return it when
            // the same battle is sent again.
            GetMap(role, "battles").SetData(battleId, Clone(result));
            period.SetDirty();
            return result;
        }

        public static DData Freeze(WandengData period, long day, long now, DData pools)
        {
            DData d = RequireDay(period, day);
            if (d.QueryBoolean("frozen", false)) return Accepted(true);
            // Freezing is idempotent and is allowed only at or after the cutoff; pools that fail
            // ValidatePools throw before anything is written.
            if (now < d.QueryLong("cutoff", 0L)) return Rejected("before_cutoff");
            ValidatePools(pools);
            DData roles = d.QueryData("roles");
            DData boxes = d.QueryData("boxes");
            foreach (KeyValuePair<string, object> pair in d.QueryData("legions"))
            {
                DData l = (DData)pair.Value;
                // Quality comes from the live total, and frozenTotal records the value it was
                // based on.
                int quality = QualityFor(l.QueryLong("total", 0L), pools);
                l.SetInt("quality", quality);
                l.SetLong("frozenTotal", l.QueryLong("total", 0L));
                DData recipients = new DData();
                l.SetData("recipients", recipients);
                DData contributions = l.QueryData("contributions");
                if (contributions != null)
                {
                    foreach (KeyValuePair<string, object> c in contributions)
                    {
                        DData role = roles.QueryData(c.Key);
                        // A box goes only to a role with positive contribution to this legion that
                        // has not forfeited. The role must be eligible for this legion before the
                        // cutoff and be in it at the cutoff (cutoffLegion, or the current legion
                        // if none). Each guid gets at most one box per day.
                        if (role != null && contributions.QueryInt(c.Key, 0) > 0 && !role.QueryBoolean("forfeited", false) &&
                            role.QueryString("eligibleLegion", null) == pair.Key &&
                            role.QueryLong("eligibleAt", 0L) < d.QueryLong("cutoff", 0L) &&
                            role.QueryString("cutoffLegion", role.QueryString("legion", string.Empty)) == pair.Key &&
                            !boxes.ContainsKey(c.Key))
                        {
                            // Each box carries the expiry and the pool entry for its quality,
                            // taken through Clone at freeze time, and ClaimBox rolls against that
                            // entry.
                            boxes.SetData(c.Key, new DData("day", day, "legion", pair.Key, "quality", quality,
                                "expire", d.QueryLong("expire", 0L), "pool", Clone(pools.QueryData(quality.ToString()))));
                            recipients.SetBoolean(c.Key, true);
                        }
                    }
                }
            }
            d.SetBoolean("frozen", true);
            // frozenAt is the cutoff, not the time of the freeze call.
            d.SetLong("frozenAt", d.QueryLong("cutoff", 0L));
            period.SetDirty();
            return Accepted(false);
        }

        public static DData ClaimBox(WandengData period, long day, string guid, long now, long roll)
        {
            DData d = RequireDay(period, day);
            DData box = d.QueryData("boxes").QueryData(guid ?? string.Empty);
            if (box == null) return Rejected("no_box");
            // A claimed box returns its stored result marked as a duplicate instead of rolling
            // again.
            DData prior = box.QueryData("result");
            if (prior != null)
            {
                DData duplicate = Clone(prior);
                duplicate.SetBoolean("duplicate", true);
                return duplicate;
            }
            // Claims are allowed only in [cutoff, expire).
            if (now < d.QueryLong("cutoff", 0L) || now >= box.QueryLong("expire", 0L))
            {
                return Rejected(now < d.QueryLong("cutoff", 0L) ? "before_cutoff" : "expired");
            }
            DData pool = box.QueryData("pool");
            // PoolWeight throws on an invalid stored pool instead of rejecting.
            long total = PoolWeight(pool);
            // The roll must lie in [0, total), which with all weights positive ensures the loop
            // below always selects a row.
            if (roll < 0L || roll >= total) return Rejected("invalid_roll");
            DData selected = null;
            // Subtracts weights in order until the roll falls inside one; for example, weights 3,
            // 5, 2 and roll 6 skip the first row (6 - 3 = 3) and select the second.
            foreach (DData row in pool.QueryDataArray("rows", false))
            {
                if (roll < row.QueryLong("weight", 0L)) { selected = row; break; }
                roll -= row.QueryLong("weight", 0L);
            }
            DData result = Accepted(false);
            result.SetLong("day", day);
            result.SetString("legion", box.QueryString("legion", null));
            result.SetInt("quality", box.QueryInt("quality", 0));
            result.SetInt("rowId", selected.QueryInt("id", 0));
            result.SetData("bonus", Clone(selected.QueryData("bonus")));
            box.SetBoolean("claimed", true);
            box.SetLong("claimedAt", now);
            box.SetData("result", Clone(result));
            period.SetDirty();
            return result;
        }

        /// <summary>
        /// The read methods return their node through Clone; a missing day, role, legion or box
        /// gives null, and a null guid or legion is looked up as an empty key.
        /// </summary>
        public static DData GetDay(WandengData period, long day) { return Clone(period.GetLedgerState().QueryData("days")?.QueryData(day.ToString())); }
        public static DData GetRole(WandengData period, long day, string guid) { return Clone(FindDay(period, day)?.QueryData("roles")?.QueryData(guid ?? string.Empty)); }
        public static DData GetLegion(WandengData period, long day, string legion) { return Clone(FindDay(period, day)?.QueryData("legions")?.QueryData(legion ?? string.Empty)); }
        public static DData GetBox(WandengData period, long day, string guid) { return Clone(FindDay(period, day)?.QueryData("boxes")?.QueryData(guid ?? string.Empty)); }

        /// <summary>
        /// Picks the highest quality from 2 to 4 whose need is met, defaulting to 1; for example,
        /// needs 0, 100, 300 and 600 with a total of 350 give quality 3.
        /// </summary>
        public static int QualityFor(long contribution, DData pools)
        {
            int quality = 1;
            for (int code = 2; code <= 4; code++)
            {
                if (contribution >= pools.QueryData(code.ToString()).QueryLong("need", 0L)) quality = code;
            }
            return quality;
        }

        /// <summary>
        /// Sums row weights with overflow checking; every row needs a positive id, a positive
        /// weight and a non-empty bonus, otherwise it throws.
        /// </summary>
        public static long PoolWeight(DData pool)
        {
            long total = 0L;
            DData[] rows = pool?.QueryDataArray("rows", false);
            if (rows == null || rows.Length == 0) throw new ArgumentException("万灯箱奖池为空");
            foreach (DData row in rows)
            {
                if (row == null || row.QueryInt("id", 0) <= 0 || row.QueryLong("weight", 0L) <= 0L ||
                    row.QueryData("bonus") == null || row.QueryData("bonus").Count == 0)
                {
                    throw new ArgumentException("万灯箱奖池行、权重或奖励不合法");
                }
                total = checked(total + row.QueryLong("weight", 0L));
            }
            return total;
        }

        private static DData FindDay(WandengData period, long day)
        {
            return period.GetLedgerState().QueryData("days")?.QueryData(day.ToString());
        }

        private static DData RequireDay(WandengData period, long day)
        {
            return FindDay(period, day) ?? throw new InvalidOperationException("请先初始化万灯活动日");
        }

        /// <summary>
        /// A missing or empty token never matches, even against another empty one.
        /// </summary>
        private static bool SameToken(DData left, DData right)
        {
            string first = left.QueryString("token", null);
            string second = right.QueryString("token", null);
            return !string.IsNullOrEmpty(first) && first == second;
        }

        private static void SetMembership(DData role, string legion, long joinTime, long version, long at, string token = null)
        {
            role.SetString("legion", legion);
            role.SetLong("joinTime", joinTime);
            role.SetLong("version", version);
            role.SetString("token", token ?? string.Empty);
            RecordMembership(role, legion, joinTime, version, at, token);
        }

        /// <summary>
        /// History is keyed by version. An existing entry is replaced only when legion, joinTime
        /// and token all match and the new time is strictly earlier, so the first recorded time is
        /// kept; a non-empty legion without a token never replaces one.
        /// </summary>
        private static void RecordMembership(DData role, string legion, long joinTime, long version, long at, string token = null)
        {
            DData history = GetMap(role, "membershipHistory");
            DData existing = history.QueryData(version.ToString());
            if (existing != null && (existing.QueryLong("at", 0L) <= at ||
                existing.QueryString("legion", null) != legion ||
                existing.QueryLong("joinTime", 0L) != joinTime ||
                existing.QueryString("token", string.Empty) != (token ?? string.Empty) ||
                (!string.IsNullOrEmpty(legion) && string.IsNullOrEmpty(token)))) return;
            history.SetData(version.ToString(), new DData("legion", legion, "joinTime", joinTime,
                "version", version, "at", at, "token", token ?? string.Empty));
        }

        private static void SetEligibility(DData role, string legion, long at, string source)
        {
            role.SetString("eligibleLegion", legion);
            role.SetLong("eligibleAt", at);
            role.SetString("source", source);
        }

        /// <summary>
        /// Requires pools 1 to 4, with quality 1 needing 0 and each later need strictly greater
        /// (for example 0, 100, 300, 600); a missing pool reads as need -1 and throws.
        /// </summary>
        private static void ValidatePools(DData pools)
        {
            if (pools == null) throw new ArgumentNullException("pools");
            long previous = -1L;
            for (int quality = 1; quality <= 4; quality++)
            {
                DData pool = pools.QueryData(quality.ToString());
                long need = pool?.QueryLong("need", 0L) ?? -1L;
                if (need < 0L || (quality == 1 && need != 0L) || (quality > 1 && need <= previous))
                {
                    throw new ArgumentException("万灯箱必须蓝底0贡献，后续品质门槛严格递增");
                }
                PoolWeight(pool);
                previous = need;
            }
        }

        /// <summary>
        /// Returns the child map under key, creating and storing an empty one when QueryData gives
        /// null.
        /// </summary>
        private static DData GetMap(DData owner, string key)
        {
            DData child = owner.QueryData(key);
            if (child == null)
            {
                child = new DData();
                owner.SetData(key, child);
            }
            return child;
        }

        /// <summary>
        /// Every public call answers in this shape: accepted with a duplicate flag, or Rejected
        /// with a reason code.
        /// </summary>
        private static DData Accepted(bool duplicate)
        {
            return new DData("accepted", true, "duplicate", duplicate);
        }

        private static DData Rejected(string reason)
        {
            return new DData("accepted", false, "duplicate", false, "reason", reason);
        }

        /// <summary>
        /// Null passes through as null, so callers can clone lookups that may be absent.
        /// </summary>
        internal static DData Clone(DData source)
        {
            return source == null ? null : WandengSettings.Copy(source);
        }
    }
}
