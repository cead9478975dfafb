/*
 * Serves one role's Wandeng activity requests: it resets the daily state, builds the info view
 * from zone-server queries, sets up trial and guard teams, runs battles and settles them, claims
 * daily box bonuses and fetches rankings. Per-day data lives in the theme's State DData, which
 * each method here replaces with an edited copy. The current battle sits in the role record under
 * BattleKey and settlement receipts under ReceiptKey. Play must store a battle before Balance can
 * settle it, and an unsettled battle is handed back instead of starting a new one. Zone calls go
 * through WandengGameBridge, keyed by the activity id and start time.
 */
using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>万灯玩法服务：副本、培养、守卫、宝箱、军团、排行与结算。</summary>
    public static class WandengService
    {
        /// <summary>
        /// Record key for the single current battle; each new Play overwrites it, and Balance marks
        /// it settled.
        /// </summary>
        private const string BattleKey = "wandengBattle";
        /// <summary>
        /// Record key for a DData of settlement receipts keyed by battle id, which lets Balance
        /// answer a repeated request with the stored receipt.
        /// </summary>
        private const string ReceiptKey = "wandengReceipts";
        /// <summary>
        /// Upper bound on the receipts that TrimReceipts keeps.
        /// </summary>
        internal const int MaxReceipts = 256;
        /// <summary>
        /// Non-readonly delegate that persists reward-bearing records; by default it writes the
        /// fields into a Redis hash through SaveRewardMarkAsync.
        /// </summary>
        private static Func<string, DData, ETModel.ETTask> SaveRewardMark = SaveRewardMarkAsync;

        /// <summary>
        /// Builds a Data_Error response and attaches a human-readable reason for the client.
        /// </summary>
        public static DData Error(string reason)
        {
            DData result = ResponseUtil.CommonError(ETModel.ErrType.Data_Error);
            result.SetString("reason", reason);
            return result;
        }

        /// <summary>
        /// A zone reply counts as accepted only if it is non-null, carries a success code and has
        /// "accepted" set to true; a success reply without that flag is treated as rejected.
        /// </summary>
        public static bool Accepted(DData result)
        {
            return result != null && ETModel.ErrType.IsSuccess(result) && result.QueryBoolean("accepted");
        }

        private static ETModel.ETTask SaveRewardMarkAsync(string hash, DData fields)
        {
            return ETModel.Redis.USER.SafeSaveDDataAsync(hash, fields);
        }

        /// <summary>
        /// Resets the per-day fields once per game day, and returns at once when the stored day
        /// already equals today's start. Blessings, recommend, boxBonuses and any other keys carry
        /// over from the previous day. The receipt trim also runs only on a day change.
        /// </summary>
        public static void EnsureDay(ETModel.Role role, ETModel.Wandeng theme)
        {
            long day = ETModel.DateMgr.Game.GetDayStartTime();
            DData state = WandengSettings.Copy(theme.State);
            if (state.QueryLong("day") == day) return;
            state.SetLong("day", day);
            // The day's power snapshot; EnsureGuards scales newly created guards from this value.
            state.SetLong("basePower", role.MaxPower);
            // Seeded from settings; Info later replaces it with the zone's authoritative value.
            state.SetInt("dailyWins", WandengSettings.GuardDailyWins);
            state.SetInt("wins", 0);
            state.SetData("guards", new DData());
            state.SetData("previousGuards", new DData());
            state.SetString("lastGuard", "");
            // Seven blessing slots, with 0 meaning an empty slot; they are created once and then
            // only changed by Prepare.
            if (!state.ContainsKey("blessings")) state.Set("blessings", new int[7]);
            // The recommendation is computed only once, because later days find the key already
            // present.
            if (!state.ContainsKey("recommend"))
            {
                int bestLevel = role.Profile.WandengBestLevel;
                state.SetInt("recommend", WandengSettings.Recommend(role.MaxPower, bestLevel));
                // Records whether the recommendation came from a previous best level rather than
                // from power alone.
                state.SetBoolean("recommendFromBest", bestLevel > 0);
            }
            theme.State = state;
            DData receipts = role.Record.GetData(ReceiptKey);
            // Receipts from older activities are dropped on each day change; see TrimReceipts for
            // which ones survive.
            if (receipts != null) role.Record.SetData(ReceiptKey, TrimReceipts(receipts));
        }

        /// <summary>
        /// Daily hook that skips roles with a missing, disconnected or uninitialized player and
        /// themes that are not open. Teams are ensured before the day reset.
        /// </summary>
        public static void OnDaily(ETModel.Wandeng theme)
        {
            ETModel.Role role = theme.Domain;
            if (role == null || role.Player?.IsConnected != true || !role.Player.Initialized || !theme.IsOpening())
                return;
            try
            {
                EnsureTeams(role);
                EnsureDay(role, theme);
            }
            catch (Exception e)
            {
                ETModel.Log.Error("万灯每日数据初始化失败，登录或玩法请求重试，角色：" + role.Guid + "，" + e);
            }
        }

        /// <summary>
        /// Does the same as OnDaily and also pre-generates the day's guards when the role can
        /// guard, the guard window is still open and daily wins remain. Every exception, including
        /// the one EnsureGuards throws when the day changes mid-generation, is logged here and not
        /// propagated.
        /// </summary>
        public static async ETModel.ETTask RefreshDaily(ETModel.Role role)
        {
            if (role == null || role.Player?.IsConnected != true || !role.Player.Initialized) return;
            try
            {
                if (!(role.GetThemeByType(ETModel.ThemeType.Wandeng) is ETModel.Wandeng theme) || !theme.IsOpening()) return;
                EnsureTeams(role);
                EnsureDay(role, theme);
                DData state = theme.State;
                // The guard window closes 72000 after the day start; elsewhere 86400 steps back a
                // full day, so this is 20 hours into the day.
                if (!CanGuard(role) || ETModel.DateMgr.Game.Now >= state.QueryLong("day") + 72000 ||
                    state.QueryInt("wins") >= state.QueryInt("dailyWins"))
                    return;
                await EnsureGuards(role.Player, theme);
            }
            catch (Exception e)
            {
                ETModel.Log.Error("万灯每日初始化暂未完成，后续登录或玩法请求重试，角色：" + role.Guid + "，" + e);
            }
        }

        /// <summary>
        /// Routes a message to the zone that serves this activity instance, identified by theme id
        /// and start time.
        /// </summary>
        private static ETModel.ETTask<DData> SendZone(ETModel.Wandeng theme, ushort msgId, DData args)
        {
            return WandengGameBridge.Send(theme.ID, theme.StartTime, msgId, args);
        }

        /// <summary>
        /// Asks the zone for the role's data for one day; the legion guid is sent even when the
        /// role has not joined a legion.
        /// </summary>
        private static ETModel.ETTask<DData> QueryDaily(ETModel.Role role, ETModel.Wandeng theme, long day)
        {
            DData args = new DData();
            args.SetLong("day", day);
            args.SetString("guid", role.Guid);
            args.SetString("legion", role.Legion.Guid);
            return SendZone(theme, IMSGID.CMD_G2CS_WANDENG_QUERY, args);
        }

        /// <summary>
        /// Builds the client view. It queries today from the zone and syncs win counts, generates
        /// guards if allowed, and collects today's box plus yesterday's box if that box is still
        /// unexpired. It then resolves member names, attaches any unsettled battle and, optionally,
        /// a level preview. Any failed zone query fails the whole call.
        /// </summary>
        public static async ETModel.ETTask<DData> Info(ETModel.Player player, ETModel.Wandeng theme, DData args)
        {
            ETModel.Role role = player.Role;
            // Uses the stored day, so EnsureDay is expected to have run for today already;
            // otherwise the zone is asked about the stale day.
            long day = theme.State.QueryLong("day");
            DData today = await QueryDaily(role, theme, day);
            if (!Accepted(today)) return Error("万灯战区数据暂不可用：" + today?.QueryString("reason"));
            // Daily wins and the win count are taken from the zone on every Info call, overriding
            // the local values; the rest is the state as it is after the query.
            DData state = WandengSettings.Copy(theme.State);
            state.SetInt("dailyWins", today.QueryData("dayInfo").QueryInt("dailyWins"));
            state.SetInt("wins", today.QueryData("role").QueryInt("wins"));
            theme.State = state;
            // Same guard conditions as RefreshDaily, but evaluated on the zone's win counts;
            // EnsureGuards may throw here, and that exception reaches the caller.
            if (CanGuard(role) && ETModel.DateMgr.Game.Now < day + 72000 &&
                state.QueryInt("wins") < state.QueryInt("dailyWins"))
                await EnsureGuards(player, theme);
            List<DData> boxes = new List<DData>();
            DData box = today.QueryData("box");
            if (box != null && box.Count > 0) boxes.Add(box);
            // Yesterday exists only from the activity's second day on. For example, on the first
            // day, day - 86400 falls before the activity's day start and the yesterday query is
            // skipped.
            if (day - 86400 >= ETModel.DateMgr.Game.GetDayStartTime(theme.StartTime))
            {
                DData yesterday = await QueryDaily(role, theme, day - 86400);
                if (!Accepted(yesterday)) return Error("万灯昨日宝箱数据暂不可用");
                DData yBox = yesterday.QueryData("box");
                // Yesterday's box is listed only while its expire time is still in the future.
                if (yBox != null && yBox.Count > 0 && yBox.QueryLong("expire") > ETModel.DateMgr.Game.Now) boxes.Add(yBox);
            }
            // Contribution entries from today's legion list and from every listed box are resolved
            // in one batch; names are written into those same DData objects, so the response
            // already carries them.
            List<DData> figures = new List<DData>();
            DData[] todayLegion = today.QueryData("legion")?.QueryDataArray("contributionList");
            if (todayLegion != null) figures.AddRange(todayLegion);
            foreach (DData listedBox in boxes)
            {
                DData[] members = listedBox.QueryDataArray("contributionList");
                if (members != null) figures.AddRange(members);
            }
            if (figures.Count > 0)
                await Api.Figure.ResolveAsync(figures, member => member.QueryString("guid"), (member, figure) =>
                {
                    if (figure != null) member.SetString("name", figure.QueryString("n"));
                });
            DData resp = new DData();
            // Copied after EnsureGuards, so newly created guards and their versions appear in the
            // response.
            resp.SetData("state", WandengSettings.Copy(theme.State));
            resp.SetInt("highest", theme.HighestLevel);
            resp.SetInt("stage", WandengSettings.Stage(theme.HighestLevel));
            resp.SetData("daily", today);
            resp.Set("boxes", boxes);
            DData pending = role.Record.GetData(BattleKey);
            // An unsettled battle is returned so the client can resume and settle it.
            if (pending != null && !pending.QueryBoolean("settled")) resp.SetData("battle", GetBattleResponse(pending));
            int preview = args.QueryInt("level");
            // Previewing a level outside the current stage fails the whole Info call, not just the
            // preview.
            if (preview > 0)
            {
                WandengLevelConfig level = WandengSettings.Level(preview);
                if (level == null || level.Stage != WandengSettings.Stage(theme.HighestLevel))
                    return Error("不能跨阶段选级");
                DData previewData = new DData();
                previewData.SetInt("level", preview);
                previewData.SetInt("stage", level.Stage);
                previewData.Set("enemyTeamIds", level.EnemyTeamIds);
                previewData.Set("enemyPowers", level.EnemyPowers);
                resp.SetData("preview", previewData);
            }
            return resp;
        }

        /// <summary>
        /// Aligns the trial teams and the guard team with configuration. Pass one goes through
        /// existing trial teams by ascending id; the first team whose first-part slot holds a given
        /// unit of class 91011 keeps it. Later mutex teams holding the same unit IID lose that
        /// slot, and the unit is released from their cache. Linked teams (LinkTeam &gt; 0) are left
        /// untouched.
        /// </summary>
        internal static void EnsureTeams(ETModel.Role role)
        {
            System.Collections.Generic.List<RoleTeamConfig> configs =
                RoleTeamConfigCategory.Instance.GetConfigs(WandengSettings.TrialTeamGroup);
            if (configs != null)
            {
                List<RoleTeamConfig> sorted = new List<RoleTeamConfig>(configs);
                sorted.Sort((left, right) => left.Id.CompareTo(right.Id));
                HashSet<long> occupiedPartIids = new HashSet<long>();
                string firstPartSlot = UnitSlotConfig.KEY(ETModel.UnitSlotType.FirstPart);
                foreach (RoleTeamConfig config in sorted)
                {
                    ETModel.TeamEns team = role.GetTeam(config.Id);
                    if (team == null || team.LinkTeam > 0) continue;
                    ETModel.UnitEns part = team.GetUnit(ETModel.UnitSlotType.FirstPart);
                    // HashSet.Add returns true on the first sighting, so the first holder
                    // continues and keeps the part; only repeat holders with PartMutex fall
                    // through to removal.
                    if (part == null || part.UnitId != 91011 || occupiedPartIids.Add(part.IID) || !config.PartMutex)
                        continue;
                    DData slots = new DData(team.Slots);
                    slots.Remove(firstPartSlot);
                    team.Slots = slots;
                    team.RefreshSlots();
                    role.CacheUnits.DownCacheUnit(part.IID, team.No, true);
                }
                // Pass two creates missing teams. The set tracks the role's unit of class 91011:
                // the first new team claims it if nobody holds it yet. For example, with no teams
                // and mutex configs A and B, A is created with true and B with false.
                ETModel.UnitEns availablePart = role.GetUnitByClassId(91011, 1);
                foreach (RoleTeamConfig config in sorted)
                {
                    if (role.GetTeam(config.Id) != null) continue;
                    bool partOccupied = availablePart != null && !occupiedPartIids.Add(availablePart.IID);
                    // The flag is false only for a mutex team whose part is already claimed.
                    role.Teams.Create(config.Id, !config.PartMutex || !partOccupied);
                }
            }
            // The guard team is created only if its config exists and the role lacks the team.
            if (RoleTeamConfigCategory.Instance.Get(WandengSettings.GuardTeamId) != null &&
                role.GetTeam(WandengSettings.GuardTeamId) == null)
                role.Teams.Create(WandengSettings.GuardTeamId);
        }

        /// <summary>
        /// Drops every trial-group team and the guard team.
        /// </summary>
        internal static void ClearTeams(ETModel.Role role)
        {
            System.Collections.Generic.List<RoleTeamConfig> configs =
                RoleTeamConfigCategory.Instance.GetConfigs(WandengSettings.TrialTeamGroup);
            if (configs != null)
                foreach (RoleTeamConfig config in configs) role.Teams.Drop(config.Id);
            role.Teams.Drop(WandengSettings.GuardTeamId);
        }

        /// <summary>
        /// Applies a client confirmation and/or a blessing loadout to a copy of the state. Every
        /// slot is checked before anything is stored, so any failure returns before theme.State is
        /// assigned and also discards the confirmation.
        /// </summary>
        public static DData Prepare(ETModel.Wandeng theme, DData args)
        {
            DData state = WandengSettings.Copy(theme.State);
            if (args.QueryBoolean("confirm"))
            {
                // The activity match is checked only when the client sends "start"; a mismatched
                // id or start time reports the activity as over.
                if (args.ContainsKey("start") && (args.QueryInt("id") != theme.ID || args.QueryLong("start") != theme.StartTime))
                    return ResponseUtil.CommonError(ETModel.ErrType.Activity_Over);
                state.SetBoolean("confirmed", true);
            }
            if (args.ContainsKey("blessings"))
            {
                int[] blessings = args.QueryIntArray("blessings");
                if (blessings == null || blessings.Length != 7)
                    return Error("赐福需提供七个槽位，0表示卸下");
                int day = WandengSettings.ActivityDay(theme.StartTime, ETModel.DateMgr.Game.Now);
                for (int i = 0; i < blessings.Length; i++)
                {
                    if (blessings[i] == 0) continue;
                    WandengBlessConfig config = WandengBlessConfigCategory.Instance.Get(blessings[i]);
                    // Each blessing must belong to its position, so index 0 needs Slot 1, index 6
                    // needs Slot 7. It must also be open by today's activity day and have its
                    // required level reached.
                    if (config == null || config.Slot != i + 1 || config.OpenDay > day || config.RequireLevel > theme.HighestLevel)
                        return Error("赐福槽位或解锁条件不满足");
                }
                state.Set("blessings", blessings);
            }
            theme.State = state;
            return new DData("state", WandengSettings.Copy(state));
        }

        /// <summary>
        /// Guarding needs a joined legion and unlock 64.
        /// </summary>
        private static bool CanGuard(ETModel.Role role)
        {
            return role.Legion.IsJoin && role.IsUnlock(64);
        }

        /// <summary>
        /// Fills every empty guard slot, one slot per entry of GuardSlotQualities with keys "0",
        /// "1", and so on. Each new guard avoids the fingerprint that slot had before and the most
        /// recently generated fingerprint. Because lastGuard is updated after each slot, slot 1
        /// also avoids the guard just made for slot 0.
        /// </summary>
        private static async ETModel.ETTask EnsureGuards(ETModel.Player player, ETModel.Wandeng theme)
        {
            DData state = WandengSettings.Copy(theme.State);
            DData guards = WandengSettings.Copy(state.QueryData("guards"));
            DData previousGuards = WandengSettings.Copy(state.QueryData("previousGuards"));
            long day = state.QueryLong("day");
            long themeStart = theme.StartTime;
            for (int slot = 0; slot < WandengSettings.GuardSlotQualities.Length; slot++)
            {
                string key = slot.ToString();
                if (guards.QueryData(key) == null)
                {
                    HashSet<string> excluded = new HashSet<string>();
                    string previous = previousGuards.QueryString(key);
                    string lastFingerprint = state.QueryString("lastGuard");
                    if (!string.IsNullOrEmpty(previous)) excluded.Add(previous);
                    if (!string.IsNullOrEmpty(lastFingerprint)) excluded.Add(lastFingerprint);
                    WandengGuardConfig config = WandengSettings.Guard(WandengSettings.GuardSlotQualities[slot]);
                    DData guard = await WandengBattleHelper.CreateGuardAsync(player, theme.StartTime,
                        state.QueryLong("basePower"), config, excluded);
                    // Creation is awaited, so the theme, its start, its opening, the day and the
                    // guard window are checked again afterwards; any change throws instead of
                    // storing a guard for the wrong day.
                    if (player.Role.GetTheme(theme.ID) != theme || theme.StartTime != themeStart ||
                        !theme.IsOpening() || ETModel.DateMgr.Game.GetDayStartTime() != day ||
                        theme.State.QueryLong("day") != day ||
                        ETModel.DateMgr.Game.Now >= day + 72000)
                        throw new InvalidOperationException("守卫生成期间活动或日期已变化，请重新刷新");
                    // A fresh version identifies this guard instance; PlayGuard rejects requests
                    // whose version does not match the current one.
                    guard.SetString("version", ETModel.IdGenerater.GenerateId().ToString());
                    // The guard goes into the state as it is now, keeping what changed during the
                    // creation.
                    state = WandengSettings.Copy(theme.State);
                    guards = WandengSettings.Copy(state.QueryData("guards"));
                    guards.SetData(key, guard);
                    state.SetString("lastGuard", guard.QueryString("fingerprint"));
                    state.SetData("guards", guards);
                    theme.State = WandengSettings.Copy(state);
                }
            }
        }

        /// <summary>
        /// Starts a battle, but while an unsettled battle exists the same battle is returned again,
        /// so a repeated request cannot start a second one.
        /// </summary>
        public static async ETModel.ETTask<DData> Play(ETModel.Player player, ETModel.Wandeng theme, DData args)
        {
            DData pending = player.Role.Record.GetData(BattleKey);
            if (pending != null && !pending.QueryBoolean("settled")) return GetBattleResponse(pending);
            string mode = args.QueryString("mode");
            if (mode == "trial") return await PlayTrial(player, theme, args);
            if (mode == "guard") return await PlayGuard(player, theme, args);
            return Error("未知的万灯战斗模式");
        }

        /// <summary>
        /// Validates the chosen level against the current stage, prepares teams with the nonzero
        /// blessings, computes the result and stores the battle. A trial battle carries no legion
        /// token and no bonus.
        /// </summary>
        private static async ETModel.ETTask<DData> PlayTrial(ETModel.Player player, ETModel.Wandeng theme,
            DData args)
        {
            ETModel.Role role = player.Role;
            DData state = theme.State;
            int slot = args.QueryInt("slot", -1);
            WandengLevelConfig level = WandengSettings.Level(args.QueryInt("level"));
            if (level == null || level.Stage != WandengSettings.Stage(theme.HighestLevel))
                return Error("不能跨阶段选级");
            List<int> blessings = new List<int>();
            foreach (int blessing in state.QueryIntArray("blessings"))
                if (blessing > 0) blessings.Add(blessing);
            DData prepared;
            string reason;
            if (!WandengBattleHelper.TryPrepareTrial(player, level, args.QueryIntList("teams"),
                args.QueryIntList("enemyOrder"), blessings,
                WandengSettings.ActivityDay(theme.StartTime, ETModel.DateMgr.Game.Now), theme.HighestLevel,
                out prepared, out reason))
                return Error(reason);
            // The time is captured before the opening check and then recorded as startedAt.
            long now = ETModel.DateMgr.Game.Now;
            if (!theme.IsOpening()) return Error("本次挑战开放时间已结束");
            DData battle = new DData();
            battle.SetString("battleId", ETModel.IdGenerater.GenerateId().ToString());
            battle.SetInt("id", theme.ID);
            battle.SetLong("start", theme.StartTime);
            battle.SetLong("end", theme.EndTime);
            battle.SetString("mode", "trial");
            battle.SetLong("day", state.QueryLong("day"));
            battle.SetInt("slot", slot);
            battle.SetData("prepared", prepared);
            battle.SetString("startLegion", "");
            battle.SetString("startToken", "");
            // The highest level at start is kept on the battle so BalanceTrial can still compare
            // against it if the theme is gone by settlement.
            battle.SetInt("highest", theme.HighestLevel);
            battle.SetLong("startedAt", now);
            DData result = await WandengBattleHelper.ComputeAsync(prepared);
            // A failed computation returns before anything is stored, so nothing becomes pending
            // and the player can retry.
            if (!ETModel.ErrType.IsSuccess(result)) return result;
            battle.SetData("result", result);
            role.Record.SetData(BattleKey, battle);
            theme.Battle = WandengSettings.Copy(battle);
            return GetBattleResponse(battle);
        }

        /// <summary>
        /// Starts a guard battle. In order, it checks eligibility, the guard window, the slot range
        /// and the zone's remaining wins, then generates guards and checks the version. It then
        /// prepares the battle, obtains the legion identity and checks the window again after all
        /// awaits.
        /// </summary>
        private static async ETModel.ETTask<DData> PlayGuard(ETModel.Player player, ETModel.Wandeng theme,
            DData args)
        {
            ETModel.Role role = player.Role;
            DData state = theme.State;
            int slot = args.QueryInt("slot", -1);
            long day = state.QueryLong("day");
            if (!CanGuard(role)) return Error("请先解锁并加入军团");
            if (ETModel.DateMgr.Game.Now >= day + 72000) return Error("今日守卫挑战已结束");
            if (slot < 0 || slot >= WandengSettings.GuardSlotQualities.Length) return Error("守卫槽位无效");
            DData daily = await QueryDaily(role, theme, day);
            if (!Accepted(daily)) return Error("军团关系同步中，请稍后重试");
            if (daily.QueryData("role").QueryInt("wins") >= daily.QueryData("dayInfo").QueryInt("dailyWins"))
                return Error("今日守卫胜利次数已用完");
            await EnsureGuards(player, theme);
            // Re-read because EnsureGuards replaces theme.State with a new copy.
            state = theme.State;
            DData guard = state.QueryData("guards").QueryData(slot.ToString());
            // A guard regenerated since the client last loaded has a new version, so stale
            // requests are refused.
            if (guard.QueryString("version") != args.QueryString("version"))
                return Error("守卫已更新，请刷新界面");
            DData prepared;
            string reason;
            if (!WandengBattleHelper.TryPrepareGuard(player, guard, out prepared, out reason))
                return Error(reason);
            // The legion identity and token fetched here are stored on the battle and later sent
            // to ConfirmLegionWin, so settlement uses the legion of the battle's start.
            DData legion = await WandengGameBridge.GetLegionIdentity(new DData(
                "legion", role.Legion.Guid, "guid", role.Guid, "id", theme.ID,
                "start", theme.StartTime, "end", theme.EndTime, "day", day));
            if (!Accepted(legion)) return Error("军团关系暂不可用，请稍后重试");
            long now = ETModel.DateMgr.Game.Now;
            if (!theme.IsOpening() || now >= state.QueryLong("day") + 72000)
                return Error("本次挑战开放时间已结束");
            DData battle = new DData();
            battle.SetString("battleId", ETModel.IdGenerater.GenerateId().ToString());
            battle.SetInt("id", theme.ID);
            battle.SetLong("start", theme.StartTime);
            battle.SetLong("end", theme.EndTime);
            battle.SetString("mode", "guard");
            battle.SetLong("day", state.QueryLong("day"));
            battle.SetInt("slot", slot);
            battle.SetData("prepared", prepared);
            battle.SetString("startLegion", legion?.QueryString("legion") ?? "");
            battle.SetString("startToken", legion?.QueryString("token") ?? "");
            battle.SetInt("highest", theme.HighestLevel);
            battle.SetLong("startedAt", now);
            // Rewards and contribution are fixed at start from the prepared guard quality, and
            // contribution is clamped to at least 0.
            WandengGuardConfig guardConfig = WandengSettings.Guard(prepared.QueryInt("quality"));
            battle.SetData("bonus", WandengSettings.Rewards(guardConfig));
            battle.SetInt("contribution", Math.Max(0, guardConfig.Contribution));
            DData result = await WandengBattleHelper.ComputeAsync(prepared);
            if (!ETModel.ErrType.IsSuccess(result)) return result;
            battle.SetData("result", result);
            role.Record.SetData(BattleKey, battle);
            theme.Battle = WandengSettings.Copy(battle);
            return GetBattleResponse(battle);
        }

        /// <summary>
        /// Client view of a battle: ids, mode and copies of prepared and result, without bonus,
        /// legion token or settlement data.
        /// </summary>
        private static DData GetBattleResponse(DData battle)
        {
            DData response = new DData();
            response.SetString("battleId", battle.QueryString("battleId"));
            response.SetInt("id", battle.QueryInt("id"));
            response.SetLong("start", battle.QueryLong("start"));
            response.SetString("mode", battle.QueryString("mode"));
            response.SetData("prepared", WandengSettings.Copy(battle.QueryData("prepared")));
            response.SetData("result", WandengSettings.Copy(battle.QueryData("result")));
            return response;
        }

        /// <summary>
        /// Settles the stored battle at most once per battle id. Stored receipts are returned again
        /// unchanged, and only a win reaches BalanceGuard or BalanceTrial. An error from those
        /// returns before the battle is marked settled, so the request can be retried. Once
        /// settled, the battle and receipts are written to the record, guard state is updated and
        /// the bonus is granted.
        /// </summary>
        public static async ETModel.ETTask<DData> Balance(ETModel.Player player, DData args)
        {
            ETModel.Role role = player.Role;
            string battleId = args.QueryString("battleId");
            if (string.IsNullOrEmpty(battleId)) return Error("缺少战斗编号");
            DData receiptsSource = role.Record.GetData(ReceiptKey);
            DData receipts = TrimReceipts(receiptsSource);
            // The trimmed receipts are written back only when trimming actually removed entries.
            if (receiptsSource != null && receipts.Count != receiptsSource.Count)
                role.Record.SetData(ReceiptKey, receipts);
            DData receipt = receipts.QueryData(battleId);
            if (receipt != null) return WandengSettings.Copy(receipt);
            DData battle = WandengSettings.Copy(role.Record.GetData(BattleKey));
            // Only the one current battle can be settled, and only once its result exists.
            if (battle.QueryString("battleId") != battleId || battle.QueryData("result") == null)
                return Error("战斗编号无效");
            if (battle.QueryBoolean("settled"))
            {
                DData settled = battle.QueryData("receipt");
                return settled != null ? WandengSettings.Copy(settled) : Error("该战斗已结算");
            }
            ETModel.Wandeng theme = role.GetThemeByType(ETModel.ThemeType.Wandeng) as ETModel.Wandeng;
            // A theme from a different activity instance is ignored, so settlement still works
            // after the activity has rolled over.
            if (theme != null && (theme.ID != battle.QueryInt("id") || theme.StartTime != battle.QueryLong("start")))
                theme = null;
            if (theme != null && theme.IsOpening()) EnsureDay(role, theme);
            // The receive time comes from the "_wdReceive" argument, not from the clock; it must
            // be positive.
            long now = args.QueryLong("_wdReceive");
            if (now <= 0) return Error("缺少服务器结算接收记录");
            bool isWin = battle.QueryData("result").QueryBoolean("iswin");
            receipt = new DData();
            receipt.SetString("battleId", battleId);
            receipt.SetBoolean("iswin", isWin);
            receipt.SetLong("receivedAt", now);
            receipt.SetString("mode", battle.QueryString("mode"));
            receipt.SetInt("id", battle.QueryInt("id"));
            receipt.SetLong("start", battle.QueryLong("start"));
            if (isWin)
            {
                string mode = battle.QueryString("mode");
                // For any mode other than guard or trial, the receipt stays as built, with no
                // bonus.
                if (mode == "guard") receipt = await BalanceGuard(role, battle, receipt);
                else if (mode == "trial") receipt = await BalanceTrial(role, theme, battle, receipt);
                if (!ETModel.ErrType.IsSuccess(receipt)) return receipt;
            }
            battle.SetBoolean("settled", true);
            battle.SetData("receipt", WandengSettings.Copy(receipt));
            receipts.SetData(battleId, receipt);
            receipts = TrimReceipts(receipts);
            DData bonus = receipt.QueryData("bonus");
            // Only guard wins carry a bonus. Before the record is updated and before the items are
            // granted, the settled battle and receipts are written to the role's Redis hash
            // together.
            if (bonus != null && bonus.Count > 0)
            {
                string hash = ETModel.RedisConst.GenerateKey(role.DomainKey, role.Record.DataKey);
                await SaveRewardMark(hash, new DData(
                    BattleKey, battle,
                    ReceiptKey, receipts));
            }
            role.Record.SetData(BattleKey, battle);
            role.Record.SetData(ReceiptKey, receipts);
            if (theme != null) theme.Battle = WandengSettings.Copy(battle);
            // ApplyGuardWin receives a theme that may be null and handles that; the bonus is
            // granted after the persistence above.
            if (isWin && battle.QueryString("mode") == "guard")
            {
                ApplyGuardWin(theme, battle, receipt.QueryData("guard"));
                WandengSettings.Give(role, bonus);
            }
            return WandengSettings.Copy(receipt);
        }

        /// <summary>
        /// Submits a new record to the ranking and raises the highest level. The baseline is the
        /// larger of the start snapshot and the current theme. For example, with highest 12,
        /// clearing level 13 before the activity end sends a score; clearing level 12 sends
        /// nothing.
        /// </summary>
        private static async ETModel.ETTask<DData> BalanceTrial(ETModel.Role role, ETModel.Wandeng theme,
            DData battle, DData receipt)
        {
            long now = receipt.QueryLong("receivedAt");
            int level = battle.QueryData("prepared").QueryInt("level");
            int highest = Math.Max(battle.QueryInt("highest"), theme?.HighestLevel ?? 0);
            if (level > highest && now < battle.QueryLong("end"))
            {
                DData detail = new DData();
                detail.SetData("prepared", WandengSettings.Copy(battle.QueryData("prepared")));
                DData rankPayload = new DData();
                rankPayload.SetString("guid", role.Guid);
                rankPayload.SetInt("level", level);
                rankPayload.SetLong("at", now);
                rankPayload.SetInt("dist", ETModel.App.DistId);
                rankPayload.SetData("detail", detail);
                DData saved = await WandengGameBridge.Send(battle.QueryInt("id"), battle.QueryLong("start"),
                    IMSGID.CMD_G2CS_WANDENG_SCORE, rankPayload);
                // If the zone rejects the score, the error makes Balance return before settling,
                // so the battle stays pending and can be retried.
                if (!Accepted(saved)) return Error("排行成绩暂未保存：" + saved?.QueryString("reason"));
            }
            highest = Math.Max(highest, level);
            receipt.SetInt("highest", highest);
            battle.SetInt("highest", highest);
            if (theme != null) theme.HighestLevel = highest;
            // The profile best level only rises; EnsureDay reads it for recommendations.
            if (highest > role.Profile.WandengBestLevel) role.Profile.WandengBestLevel = highest;
            return receipt;
        }

        /// <summary>
        /// Confirms a guard win with the battle's zone and attaches the zone result and the bonus
        /// to the receipt.
        /// </summary>
        private static async ETModel.ETTask<DData> BalanceGuard(ETModel.Role role, DData battle,
            DData receipt)
        {
            string battleId = battle.QueryString("battleId");
            DData confirmation = battle.QueryData("guardConfirmation");
            // An accepted confirmation is cached on the battle and saved to the record, so a retry
            // does not confirm with the zone again. A confirmation whose zone result was not
            // accepted is requested again.
            if (confirmation == null || !Accepted(confirmation.QueryData("zoneResult")))
            {
                ETModel.CrossServerConfig zone =
                    ETModel.App.GameServerConfig.GetZoneServer(battle.QueryLong("start"));
                if (zone == null) return Error("守卫所属战区暂不可用，请稍后重试");
                confirmation = await WandengGameBridge.ConfirmLegionWin(new DData(
                    "legion", battle.QueryString("startLegion"), "guid", role.Guid,
                    "id", battle.QueryInt("id"), "start", battle.QueryLong("start"),
                    "end", battle.QueryLong("end"), "zoneId", zone.Id, "day", battle.QueryLong("day"),
                    "battleId", battleId, "token", battle.QueryString("startToken"),
                    "contribution", battle.QueryInt("contribution"), "quitAt", role.Legion.QuitTime));
                if (!Accepted(confirmation)) return Error("军团结算暂不可用，请稍后重试");
                battle.SetData("guardConfirmation", WandengSettings.Copy(confirmation));
                role.Record.SetData(BattleKey, WandengSettings.Copy(battle));
            }
            DData zoneResult = confirmation.QueryData("zoneResult");
            // The confirmation call can succeed while its inner zone result is rejected; that case
            // is reported with the zone's reason.
            if (!Accepted(zoneResult)) return Error("守卫结算被拒绝：" + zoneResult?.QueryString("reason"));
            receipt.SetData("guard", zoneResult);
            receipt.SetLong("confirmedAt", confirmation.QueryLong("confirmedAt"));
            receipt.SetData("bonus", WandengSettings.Copy(battle.QueryData("bonus")));
            return receipt;
        }

        /// <summary>
        /// Records a guard win in today's state, provided the theme still belongs to the battle's
        /// day. It takes wins from the zone result, moves the slot's fingerprint to previousGuards
        /// and empties the slot. The next EnsureGuards then creates a new guard there that avoids
        /// the beaten one.
        /// </summary>
        private static void ApplyGuardWin(ETModel.Wandeng theme, DData battle, DData result)
        {
            if (theme != null && theme.State.QueryLong("day") == battle.QueryLong("day"))
            {
                DData state = WandengSettings.Copy(theme.State);
                state.SetInt("wins", result.QueryInt("wins"));
                string key = battle.QueryInt("slot").ToString();
                DData guards = state.QueryData("guards");
                DData previous = WandengSettings.Copy(state.QueryData("previousGuards"));
                previous.SetString(key, guards.QueryData(key)?.QueryString("fingerprint") ?? "");
                state.SetData("previousGuards", previous);
                guards.Remove(key);
                theme.State = state;
            }
        }

        /// <summary>
        /// Newest first: descending activity start, then activity id, then receive time, and
        /// finally descending ordinal key as the last tie-break, so the order is deterministic.
        /// </summary>
        private static int CompareReceipts(KeyValuePair<string, DData> left, KeyValuePair<string, DData> right)
        {
            int compared = right.Value.QueryLong("start").CompareTo(left.Value.QueryLong("start"));
            if (compared != 0) return compared;
            compared = right.Value.QueryInt("id").CompareTo(left.Value.QueryInt("id"));
            if (compared != 0) return compared;
            compared = right.Value.QueryLong("receivedAt").CompareTo(left.Value.QueryLong("receivedAt"));
            return compared != 0 ? compared : string.CompareOrdinal(right.Key, left.Key);
        }

        /// <summary>
        /// Returns a new DData holding copies of the newest receipts, which can come from at most
        /// two distinct activities (id plus start) and number at most MaxReceipts. Null input or
        /// values that are not DData give an empty or smaller result.
        /// </summary>
        internal static DData TrimReceipts(DData source)
        {
            List<KeyValuePair<string, DData>> selected = new List<KeyValuePair<string, DData>>();
            if (source != null)
                foreach (KeyValuePair<string, object> pair in source)
                    if (pair.Value is DData receipt)
                        selected.Add(new KeyValuePair<string, DData>(pair.Key, receipt));
            selected.Sort(CompareReceipts);
            DData result = new DData();
            HashSet<string> activities = new HashSet<string>();
            foreach (KeyValuePair<string, DData> pair in selected)
            {
                string activityKey = pair.Value.QueryInt("id") + ":" + pair.Value.QueryLong("start");
                // A receipt from an already kept activity always passes; a third activity is
                // skipped. For example, with activities at starts 200, 150 and 100, every receipt
                // from the start-100 activity is dropped.
                if (!activities.Contains(activityKey) && activities.Count >= 2) continue;
                activities.Add(activityKey);
                if (result.Count >= MaxReceipts) break;
                result.SetData(pair.Key, WandengSettings.Copy(pair.Value));
            }
            return result;
        }

        /// <summary>
        /// Claims the bonus of a day's box once per day key. A cached result is returned again, and
        /// otherwise the zone is asked to grant the claim. The claim is then persisted to Redis
        /// before the in-memory state changes and the items are granted. The day comes from args
        /// and is passed to the zone unchanged.
        /// </summary>
        public static async ETModel.ETTask<DData> BoxBonus(ETModel.Role role, ETModel.Wandeng theme, DData args)
        {
            long day = args.QueryLong("day");
            string dayKey = day.ToString();
            DData cached = theme.State?.QueryData("boxBonuses")?.QueryData(dayKey);
            if (cached != null) return WandengSettings.Copy(cached);
            DData payload = new DData();
            payload.SetLong("day", day);
            payload.SetString("guid", role.Guid);
            DData result = await SendZone(theme, IMSGID.CMD_G2CS_WANDENG_BOX_BONUS, payload);
            if (!Accepted(result)) return Error("宝箱不可领取：" + result?.QueryString("reason"));
            // The theme state with this day's claim added.
            DData Claimed()
            {
                DData state = WandengSettings.Copy(theme.State);
                DData boxBonuses = WandengSettings.Copy(state.QueryData("boxBonuses"));
                boxBonuses.SetData(dayKey, WandengSettings.Copy(result));
                state.SetData("boxBonuses", boxBonuses);
                return state;
            }
            // Copies the theme's stored fields, replaces the "wd" field with the claimed state and
            // writes the result under the theme's index in the theme's Redis hash.
            DData themeUpdate = new DData(theme.GetReadOnlyData());
            themeUpdate.SetData("wd", Claimed());
            string hash = ETModel.RedisConst.GenerateKey(role.DomainKey, theme.DataKey);
            await SaveRewardMark(hash, new DData(theme.Index, themeUpdate));
            // The claim goes into the state as it is after the save.
            theme.State = Claimed();
            WandengSettings.Give(role, result.QueryData("bonus"));
            return result;
        }

        /// <summary>
        /// Forwards a rank page request to the zone and fills in display data for player or legion
        /// entries. Offset is clamped to at least 0 and count to 1..100, with a default of 20; for
        /// example, a count of 500 becomes 100. Other kinds, and rejected replies, are returned as
        /// the zone sent them.
        /// </summary>
        public static async ETModel.ETTask<DData> Rank(ETModel.Role role, ETModel.Wandeng theme, DData args)
        {
            string kind = args.QueryString("kind", "player");
            DData payload = new DData();
            payload.SetString("kind", kind);
            payload.SetInt("offset", Math.Max(0, args.QueryInt("offset")));
            payload.SetInt("count", Math.Max(1, Math.Min(100, args.QueryInt("count", 20))));
            payload.SetString("target", kind == "legion" ? role.Legion.Guid : role.Guid);
            DData result = await SendZone(theme, IMSGID.CMD_G2CS_WANDENG_RANK, payload);
            if (!Accepted(result) || (kind != "player" && kind != "legion")) return result;
            List<DData> members = new List<DData>();
            DData[] entries = result.QueryDataArray("entries");
            if (entries != null)
                foreach (DData entry in entries)
                    if (entry != null && !string.IsNullOrEmpty(entry.QueryString("guid"))) members.Add(entry);
            DData self = result.QueryData("self");
            if (self != null && !string.IsNullOrEmpty(self.QueryString("guid"))) members.Add(self);
            if (members.Count == 0) return result;
            if (kind == "legion")
            {
                // Per-call cache keyed by guid, so a legion that appears both in entries and as
                // self is loaded once; a missing legion is cached as null.
                Dictionary<string, DData> figures = new Dictionary<string, DData>();
                foreach (DData member in members)
                {
                    string guid = member.QueryString("guid");
                    if (!figures.TryGetValue(guid, out DData figure))
                    {
                        ETModel.Legion legion = await LegionSystem.GetZoneLegionAsync(
                            ETModel.SingleComponent<ETModel.LegionComponent>.Instance, guid);
                        figure = legion?.Profile.GetDData();
                        figures.Add(guid, figure);
                    }
                    if (figure != null)
                    {
                        member.SetString("name", figure.QueryString("name"));
                        member.SetInt("icon", figure.QueryInt("icon"));
                        // Dist falls back to the entry's own value, and legion level defaults to
                        // 1.
                        member.SetInt("dist", figure.QueryInt("dist", member.QueryInt("dist")));
                        member.SetInt("legionLevel", figure.QueryInt("level", 1));
                    }
                }
            }
            else
            {
                // Player entries are resolved in one batch, and the figure's short field names are
                // mapped onto the entry fields.
                await Api.Figure.ResolveAsync(members, member => member.QueryString("guid"), (member, figure) =>
                {
                    if (figure == null) return;
                    member.SetString("name", figure.QueryString("n"));
                    member.SetInt("icon", figure.QueryInt("ic"));
                    member.SetLong("frame", figure.QueryLong("hf"));
                    member.SetLong("title", figure.QueryLong("tl"));
                    member.SetInt("dist", figure.QueryInt("dist", member.QueryInt("dist")));
                    member.SetLong("power", figure.QueryLong("mpw"));
                });
            }
            return result;
        }
    }
}
