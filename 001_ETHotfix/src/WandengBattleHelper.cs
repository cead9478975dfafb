/*
 * Builds and runs Wandeng battles in two modes. Trial mode checks the player's chosen teams, enemy
 * order and blessings, then pairs each own team with a scaled chapter enemy team to make one to
 * three rounds. Guard mode fights one round against a stored guard snapshot. CreateGuardAsync
 * produces those snapshots: it samples ranked players in the same zone within widening power
 * windows, and falls back to scaled robot teams. Each prepared round carries copies of its team
 * and enemy plus a fresh seed; ComputeAsync fights every round in order and wins only if all
 * rounds win.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    public static class WandengBattleHelper
    {
        /// <summary>
        /// Slot key of the planet unit. HasFormation requires it, and TryOwnTeams leaves it out of
        /// the per-unit rule replay.
        /// </summary>
        private const int PlanetSlot = 10000;

        /// <summary>
        /// Succeeds only if every check passes, then gives "prepared" with one round per stage; on
        /// failure "error" holds the message and "prepared" stays null. The own team, the enemy and
        /// the blessings are all validated before any round is built.
        /// </summary>
        public static bool TryPrepareTrial(Player player, WandengLevelConfig level, IList<int> teamNos, IList<int> enemyOrder, IList<int> blessIds, int activityDay, int maxLevel, out DData prepared, out string error)
        {
            prepared = null; error = null;
            if (player == null || level == null) return Fail("万灯演武关卡不存在", out error);
            int stage = level.Stage;
            // Stage must be 1 to 3, and each enemy array needs exactly one entry per stage,
            // because rounds index both arrays by the enemy order.
            if (stage < 1 || stage > 3 || level.EnemyTeamIds == null || level.EnemyTeamIds.Length != stage || level.EnemyPowers == null || level.EnemyPowers.Length != stage) return Fail("万灯演武配置错误：阶段与敌队数量不一致", out error);
            List<RoleTeamConfig> configs = RoleTeamConfigCategory.Instance.GetConfigs(WandengSettings.TrialTeamGroup);
            if (configs == null || configs.Count < stage) return Fail("万灯演武配置错误：试炼编队组缺失", out error);
            // Team configs are sorted by Id so the allowed team numbers do not depend on the
            // config order. For example, ids 9, 3, 5 with stage 2 allow teams 3 and 5.
            List<RoleTeamConfig> ordered = new List<RoleTeamConfig>(configs); ordered.Sort((left, right) => left.Id.CompareTo(right.Id));
            List<int> orderedTeamIds = new List<int>(); for (int index = 0; index < stage; index++) orderedTeamIds.Add(ordered[index].Id);
            // teamNos must be a permutation of the allowed ids; a null list means ascending id
            // order.
            if (!TryOrder(orderedTeamIds, teamNos, out List<int> teams)) return Fail("万灯演武队伍编号不属于当前阶段", out error);
            // Enemy order is a permutation of 0..stage-1. For example, [1,0] makes round 0 fight
            // enemy entry 1.
            List<int> enemyIndexes = new List<int>(); for (int index = 0; index < stage; index++) enemyIndexes.Add(index);
            if (!TryOrder(enemyIndexes, enemyOrder, out List<int> enemies)) return Fail("万灯演武敌方对阵顺序非法", out error);
            if (!TryBlessings(blessIds, activityDay, maxLevel, out List<DData> blessings, out error)) return false;
            if (!TryOwnTeams(player, teams, out List<DData> ownTeams, out error)) return false;
            List<DData> rounds = new List<DData>();
            // Round i pairs own team teams[i] with enemy entry enemies[i], so both orders decide
            // the pairings.
            for (int index = 0; index < stage; index++)
            {
                int enemyIndex = enemies[index];
                int enemyLevel = level.EnemyTeamIds[enemyIndex];
                long targetPower = level.EnemyPowers[enemyIndex];
                // A zero or negative target power is rejected here, because TryScale would fail on
                // it anyway.
                if (!TryGetTrialEnemyConfig(enemyLevel, out LevelConfig enemyConfig) || targetPower <= 0)
                    return Fail("万灯演武配置错误：章节敌队或目标战力无效", out error);
                // The level team is copied before scaling so that TryScale works on this round's
                // copy and not on the data the level helper returned.
                DData enemyTeam = DDataHelper.CopyData(LevelHelper.Instance.GetLevelTeam(enemyConfig));
                if (!TryScale(enemyTeam, targetPower, out long enemyPower)) return Fail("万灯演武配置错误：敌队为空或不能计算战力", out error);
                DData round = CreateRound(ownTeams[index], enemyTeam, blessings, "trial");
                // teamNo and enemyIndex are recorded on each round so results can be matched back
                // to the player's choices.
                round.SetInt("teamNo", teams[index]); round.SetInt("enemyIndex", enemyIndex); rounds.Add(round);
            }
            prepared = new DData("rounds", rounds); prepared.SetString("mode", "trial"); prepared.SetInt("level", level.No); prepared.SetInt("stage", stage);
            return true;
        }

        /// <summary>
        /// Accepts an enemy level only if it resolves in chapter 400000 and its details describe
        /// one single-wave unit layout that includes the planet slot and at least one hero slot.
        /// </summary>
        internal static bool TryGetTrialEnemyConfig(int enemyLevel, out LevelConfig config)
        {
            const int wandengChapter = 400000;
            config = null;
            // Zero or negative level numbers are rejected before lookup.
            if (enemyLevel <= 0) return false;
            config = LevelHelper.Instance.GetLevel(wandengChapter, enemyLevel);
            if (config == null || config.Chapter != wandengChapter || config.Detail == null) return false;
            bool planetPresent = false, heroPresent = false;
            HashSet<int> slots = new HashSet<int>();
            foreach (int detailId in config.Detail)
            {
                LevelDetailConfig detail = LevelHelper.Instance.GetDetail(config.Chapter, detailId);
                // Every detail must be a single unit, not a team, in wave 0, with a slot number
                // above 100. Any other detail fails the whole level.
                if (detail == null || detail.IsTeam || detail.Wave != 0 || detail.Num <= 100) return false;
                // 202 是关卡规则位，不是可战斗单位槽位。
                if (detail.Num > 201 && detail.Num <= 202) continue;
                UnitSlotConfig slot = UnitSlotConfigCategory.Instance.Get(detail.Num);
                UnitConfig unit = UnitConfigCategory.Instance.Get(detail.UnitID);
                // The slot's unit type must equal the unit's type, and each slot may appear once;
                // HashSet.Add returns false on a repeated slot.
                if (slot == null || unit == null || slot.UnitType != unit.UnitType || !slots.Add(detail.Num)) return false;
                if (detail.Num == PlanetSlot) planetPresent = true;
                if (slot.UnitType.IsHero()) heroPresent = true;
            }
            return planetPresent && heroPresent;
        }

        /// <summary>
        /// Builds a single guard round against snapshot["team"], fought by the player's guard team
        /// with no blessings. The snapshot's quality is carried into the prepared data.
        /// </summary>
        public static bool TryPrepareGuard(Player player, DData guardSnapshot, out DData prepared, out string error)
        {
            prepared = null; error = null;
            // The snapshot must hold a team with an occupied planet slot and a hero slot.
            if (guardSnapshot == null || !HasFormation(guardSnapshot.QueryData("team"))) return Fail("万灯演武守卫快照无效", out error);
            if (!TryOwnTeams(player, new List<int> { WandengSettings.GuardTeamId }, out List<DData> ownTeams, out error)) return false;
            List<DData> rounds = new List<DData> { CreateRound(ownTeams[0], guardSnapshot.QueryData("team"), new List<DData>(), "guard") };
            prepared = new DData("rounds", rounds); prepared.SetString("mode", "guard"); prepared.SetInt("quality", guardSnapshot.QueryInt("quality")); return true;
        }

        /// <summary>
        /// Expects the data made by TryPrepareTrial or TryPrepareGuard. A missing list, or one
        /// outside 1 to 3 rounds, gives a Data_Error response.
        /// </summary>
        public static async ETTask<DData> ComputeAsync(DData prepared)
        {
            List<DData> rounds = prepared == null ? null : prepared.QueryDataList("rounds", false);
            if (rounds == null || rounds.Count < 1 || rounds.Count > 3) return ResponseUtil.CommonError("Data_Error");
            List<DData> results = new List<DData>();
            bool win = true;
            foreach (DData round in rounds)
            {
                // Each round is copied before it is sent, so the prepared data stays unchanged if
                // this call runs again.
                DData raw = await BattleHelper.QueryBattle(BattleType.Wandeng, DDataHelper.CopyData(round));
                // A failed battle ends the whole computation and returns that battle's own error
                // reply. A null reply becomes Battle_Error.
                if (raw == null || !ErrType.IsSuccess(raw)) return raw ?? ResponseUtil.CommonError("Battle_Error");
                DData resultDb = raw.QueryData("resultDb"), logDb = raw.QueryData("logDb");
                if (resultDb == null || logDb == null) return ResponseUtil.CommonError("Battle_Error");
                // A result state of 4 counts as a round win; any other state, or a missing one
                // (default 0), is a loss.
                bool roundWin = resultDb.QueryInt("state", 0) == 4;
                // Losing a round does not stop the loop: every round is fought, and the overall
                // win is the AND of all round wins.
                win &= roundWin; raw.SetBoolean("iswin", roundWin); results.Add(DDataHelper.CopyData(raw));
            }
            DData result = new DData("rounds", results); result.SetBoolean("iswin", win); return result;
        }

        /// <summary>
        /// Returns a guard snapshot near basePower × PowerRate. It tries sampled real players
        /// first, then robots, and adds the chosen fingerprint to recentFingerprints when that set
        /// is given. It throws on bad config, an unknown zone, a failed rank query, or when every
        /// robot try repeats a recent fingerprint.
        /// </summary>
        public static async ETTask<DData> CreateGuardAsync(Player player, long activityStartTime, long basePower, WandengGuardConfig config, ISet<string> recentFingerprints)
        {
            if (player == null || config == null || basePower <= 0 || config.PowerRate <= Fix64.zero || config.MatchErrors == null || config.MatchErrors.Length == 0 || config.RobotTeamIds == null || config.RobotTeamIds.Length == 0) throw new InvalidOperationException("万灯演武配置错误：守卫战力、匹配区间或机器人模板缺失");
            // Target is at least 1, and the checked cast throws on overflow. For example, base
            // 10000 × rate 1.2 gives 12000.
            long targetPower = Math.Max(1, checked((long)(basePower * config.PowerRate.db_value)));
            CrossServerConfig zone = App.GameServerConfig.GetZoneServer(activityStartTime);
            if (zone == null) throw new InvalidOperationException("万灯演武活动战区不存在");

            // queried stops the same role being sampled twice when the power windows overlap
            // across match errors.
            HashSet<string> queried = new HashSet<string>();
            List<DData> candidates = new List<DData>();
            int sampled = 0;
            // Match errors are tried in config order, each giving one power window. With target
            // 12000 and error 0.1 the window is 10800..13200.
            for (int errorIndex = 0; errorIndex < config.MatchErrors.Length; errorIndex++)
            {
                Fix64 error = config.MatchErrors[errorIndex];
                if (error < Fix64.zero || error > Fix64.one) throw new InvalidOperationException("万灯演武配置错误：匹配误差必须在 0 到 1 之间");
                long low = Math.Max(1, checked((long)(targetPower * (1.0 - error.db_value))));
                long high = checked((long)(targetPower * (1.0 + error.db_value)));
                // 先用已采样的候选匹配当前误差区间
                if (TryMatchCachedGuard(candidates, low, high, recentFingerprints, out DData cacheMatched)) return cacheMatched;
                // After the sample limit is reached, later windows only search the candidates
                // already cached and send no more rank queries.
                if (sampled >= WandengSettings.GuardMatchSampleLimit) continue;

                // Asks the zone rank service for entries whose score falls between low and high.
                DData request = new DData("type", 1001); request.SetInt("stype", 0); request.SetLong("date", 0); request.SetLong("from", low); request.SetLong("to", high); request.SetBoolean("member", false);
                DData reply = await global::Api.Zone.SendZone(zone, IMSGID.CMD_G2CS_RANK_QUERY_RANGE_BY_SCORE, request);
                if (reply == null || !ErrType.IsSuccess(reply)) throw new InvalidOperationException("万灯演武守卫匹配查询失败");
                // A reply with no usable list moves on to the next window without failing.
                if (!(reply.Query("list") is IEnumerable<IRankEntry> records)) continue;
                foreach (IRankEntry record in records)
                {
                    if (sampled >= WandengSettings.GuardMatchSampleLimit) break;
                    // The player never matches against their own role, and a role already seen in
                    // an earlier window is skipped.
                    if (record == null || record.Guid == player.Role.Guid || !queried.Add(record.Guid)) continue;
                    // The candidate's zone is derived from its guid's app id, and only candidates
                    // in the same zone as this activity are kept.
                    GameServerConfig gameServer = GameServerConfigCategory.Instance.Get(RadixHelper.AppId(RadixHelper.UID(record.Guid)));
                    if (gameServer?.GetZoneServer(activityStartTime)?.Id != zone.Id) continue;
                    sampled++;
                    DData candidate;
                    long snapshotAt = DateMgr.Game.Now;
                    try { candidate = await global::Api.Player.GetTeamAsync(record.Guid, TeamType.GuardUp); }
                    catch (Exception exception) { Log.Error($"万灯演武读取守卫候选队伍失败，跳过角色 {record.Guid}：{exception}"); continue; }
                    // A team whose read took longer than the max snapshot age is dropped, as is
                    // one without a planet and a hero.
                    if (DateMgr.Game.Now - snapshotAt > WandengSettings.GuardSnapshotMaxAgeSeconds || !HasFormation(candidate)) continue;
                    candidate = DDataHelper.CopyData(candidate);
                    long power = TeamData.GetTempTeamPower(candidate);
                    string candidateFingerprint = Fingerprint(candidate);
                    DData snapshot = GuardSnapshot(candidate, power, config.Quality, record.Guid, false, candidateFingerprint, zone.Id);
                    // GuardSnapshot stamps the current time; this resets it to before the fetch,
                    // so the age check in TryMatchCachedGuard counts the read time too.
                    snapshot.SetLong("snapshotTime", snapshotAt);
                    candidates.Add(snapshot);
                    // Each new candidate is matched straight away, so sampling stops at the first
                    // fresh, in-range team that is not recent.
                    if (TryMatchCachedGuard(candidates, low, high, recentFingerprints, out DData matched)) return matched;
                }
            }

            for (int attempt = 0; attempt < WandengSettings.GuardRobotTryLimit; attempt++)
            {
                // Robot templates are cycled by attempt. For example, with 2 ids, attempts 0,1,2
                // use ids 0,1,0.
                int robotTeamId = config.RobotTeamIds[attempt % config.RobotTeamIds.Length];
                if (TeamConfigCategory.Instance.Get(robotTeamId) == null) throw new InvalidOperationException($"万灯演武配置错误：机器人 TeamConfig {robotTeamId} 不存在");
                DData configured = TeamConfigCategory.Instance.GetFullTeam(robotTeamId, TeamType.Robot);
                if (!HasFormation(configured)) throw new InvalidOperationException($"万灯演武配置错误：机器人 TeamConfig {robotTeamId} 不是有效阵容");
                // Each try builds a new robot from a newly generated id, then scales it to the
                // target power.
                DData robot = TeamData.CreateRefRobotTeam(IdGenerater.GenerateId(), configured);
                if (!TryScale(robot, targetPower, out long robotPower)) throw new InvalidOperationException("万灯演武配置错误：机器人无法计算战力");
                string fingerprint = Fingerprint(robot);
                // With no recentFingerprints set, the expression yields true, so the first robot
                // is accepted. Otherwise a robot is accepted only if its fingerprint is not
                // recent.
                if (!recentFingerprints?.Contains(fingerprint) ?? true)
                {
                    recentFingerprints?.Add(fingerprint);
                    return GuardSnapshot(robot, robotPower, config.Quality, "", true, fingerprint, zone.Id);
                }
            }
            throw new InvalidOperationException("万灯演武守卫生成失败：机器人重试后仍重复");
        }

        /// <summary>
        /// Returns the first cached candidate that is not older than the max age, has power within
        /// [low, high] inclusive, and has a fingerprint not in the recent set. It records that
        /// fingerprint so it is not matched again.
        /// </summary>
        private static bool TryMatchCachedGuard(List<DData> candidates, long low, long high, ISet<string> recentFingerprints, out DData matched)
        {
            matched = null;
            long now = DateMgr.Game.Now;
            foreach (DData candidate in candidates)
            {
                if (now - candidate.QueryLong("snapshotTime") > WandengSettings.GuardSnapshotMaxAgeSeconds) continue;
                long cachedPower = candidate.QueryLong("power");
                if (cachedPower < low || cachedPower > high) continue;
                string fingerprint = candidate.QueryString("fingerprint");
                if (recentFingerprints != null && recentFingerprints.Contains(fingerprint)) continue;
                recentFingerprints?.Add(fingerprint);
                matched = candidate;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Wraps a copied team with its power, quality, source guid (empty for robots), robot flag,
        /// fingerprint, creation time and zone id.
        /// </summary>
        private static DData GuardSnapshot(DData team, long power, int quality, string guid, bool robot, string fingerprint, int zoneId)
        {
            DData snapshot = new DData("team", DDataHelper.CopyData(team));
            snapshot.SetLong("power", power); snapshot.SetInt("quality", quality); snapshot.SetString("sourceGuid", guid); snapshot.SetBoolean("isRobot", robot); snapshot.SetString("fingerprint", fingerprint); snapshot.SetLong("snapshotTime", DateMgr.Game.Now); snapshot.SetInt("zoneId", zoneId); return snapshot;
        }

        /// <summary>
        /// Every round gets its own generated seed. The team, enemy and battle fills are copied, so
        /// later changes to the inputs do not reach the round.
        /// </summary>
        private static DData CreateRound(DData team, DData enemy, List<DData> blessings, string mode)
        {
            DData round = new DData("seed", IdGenerater.GenerateId()); round.SetData("team", DDataHelper.CopyData(team)); round.SetData("eteam", DDataHelper.CopyData(enemy));
            DData fills = new DData("blessings", blessings); fills.SetString("mode", mode); round.SetData("battlefills", DDataHelper.CopyData(fills)); return round;
        }
        /// <summary>
        /// Returns true only if requested is a permutation of expected. A null request means
        /// expected order. For example, expected [0,1,2] accepts [2,0,1] but rejects [0,0,1], since
        /// the second 0 cannot be removed.
        /// </summary>
        private static bool TryOrder(List<int> expected, IList<int> requested, out List<int> result)
        {
            result = requested == null ? new List<int>(expected) : new List<int>(requested);
            if (result.Count != expected.Count) return false;
            HashSet<int> remaining = new HashSet<int>(expected);
            foreach (int value in result) if (!remaining.Remove(value)) return false;
            return remaining.Count == 0;
        }
        /// <summary>
        /// Each blessing's config is checked and turned into a snapshot. At most one blessing may
        /// fill each slot, and each must be unlocked by activity day and max level.
        /// </summary>
        private static bool TryBlessings(IList<int> ids, int activityDay, int maxLevel, out List<DData> blessings, out string error)
        {
            blessings = new List<DData>(); error = null; HashSet<int> slots = new HashSet<int>();
            // A null list means no blessings, which is allowed.
            if (ids == null) return true;
            foreach (int id in ids)
            {
                // Id 0 marks an empty pick and is skipped without any checks.
                if (id == 0) continue;
                WandengBlessConfig config = WandengBlessConfigCategory.Instance.Get(id);
                if (config == null || config.Slot <= 0 || !slots.Add(config.Slot) || config.OpenDay > activityDay || config.RequireLevel > maxLevel) return Fail("万灯演武赐福尚未解锁或选择非法", out error);
                DData snapshot = new DData("id", config.Id); snapshot.SetInt("slot", config.Slot); snapshot.SetBoolean("placeholder", config.IsPlaceholder); snapshot.SetInt("skillId", config.SkillId); snapshot.SetString("effectKey", config.QueryString("EffectKey"));
                DData configuredArgs = config.QueryData("EffectArgs"); object rawArgs = config.GetReadOnlyData().Query("EffectArgs");
                // A raw EffectArgs that is non-empty but did not read as an object is a config
                // error, not an empty argument set.
                if (configuredArgs == null && rawArgs != null && !string.IsNullOrEmpty(rawArgs.ToString())) return Fail($"万灯演武配置错误：赐福 {id} 效果参数不是对象", out error);
                snapshot.SetData("effectArgs", DDataHelper.CopyData(configuredArgs));
                if (!IsSupportedBlessing(snapshot)) return Fail($"万灯演武配置错误：赐福 {id} 尚未绑定受支持的战斗效果", out error);
                blessings.Add(snapshot);
            }
            return true;
        }
        /// <summary>
        /// Only blessings with no effect key and no effect arguments pass. A placeholder must have
        /// skill id 0, and any other blessing must have a positive skill id that the behaviour
        /// component resolves to the same id.
        /// </summary>
        internal static bool IsSupportedBlessing(DData snapshot)
        {
            if (snapshot == null || !string.IsNullOrEmpty(snapshot.QueryString("effectKey")) || (snapshot.QueryData("effectArgs")?.Count ?? 0) > 0) return false;
            int skillId = snapshot.QueryInt("skillId");
            if (snapshot.QueryBoolean("placeholder")) return skillId == 0;
            return skillId > 0 && BehaviourComponent.Instance?.ExportSkillConfig(skillId.ToString(), false)?.Id == skillId;
        }
        /// <summary>
        /// Each chosen team is checked alone, then all teams are checked together for preset
        /// conflicts. Each unit is then replayed into an empty sandbox copy of its team under the
        /// normal up-rules. The full battle team data of each team is returned, in teamNos order.
        /// </summary>
        private static bool TryOwnTeams(Player player, List<int> teamNos, out List<DData> fullTeams, out string error)
        {
            fullTeams = new List<DData>(); error = null; if (player == null) return Fail("玩家不存在", out error);
            List<RoleTeamConfig> teamConfigs = new List<RoleTeamConfig>(); List<TeamEns> teams = new List<TeamEns>(); List<DData> snapshots = new List<DData>();
            List<TeamEns> sandboxes = new List<TeamEns>();
            foreach (int no in teamNos)
            {
                RoleTeamConfig config = RoleTeamConfigCategory.Instance.GetConfig(no); TeamEns team = player.GetTeam(no);
                // A team must have a config, exist, not be a linked team, and have at least one
                // hero.
                if (config == null || team == null || team.LinkTeam > 0 || team.GetHerosCount() <= 0) return Fail("万灯演武每队至少上阵一个单位，且不能使用链接编队", out error);
                teamConfigs.Add(config); teams.Add(team); TeamPresetSnapshot snapshot = TeamPresetSnapshotService.Capture(player.Role, team, config.TeamType);
                if (!ValidatePeripheral(player, config, snapshot, out error)) return false; snapshots.Add(snapshot.Data);
                // The sandbox starts with empty slots and the same index as the real team, so the
                // replay below rebuilds it one unit at a time.
                TeamEns sandbox = new TeamEns(player.Role.Teams, team.Index, new DData("l", new DData()), false); sandbox.RefreshSlots(); sandboxes.Add(sandbox);
            }
            // All snapshots are checked together, so cross-team conflicts such as a unit shared
            // between teams are reported here.
            TeamPresetConflictResult presetResult = TeamPresetServerService.ValidateSnapshots(player, 0, snapshots.Count, snapshots);
            foreach (TeamPresetConflictItem item in presetResult.Items)
            {
                // A negative team index is mapped to 0, so conflicts not tied to one team are
                // judged by the first team's config.
                RoleTeamConfig config = teamConfigs[Math.Max(0, item.TeamIndex)];
                if (!IgnorePresetOnlyConflict(item.Code, config)) return Fail($"万灯演武编队非法：{item.Code}，队伍 {config.Id}，槽位 {item.Slot}", out error);
            }
            // During the replay, slot lookups go to the sandboxes, so each unit is checked only
            // against units already replayed, not against the real team layout.
            TeamUnitUpRuleContext context = new TeamUnitUpRuleContext { IsFinalFormationReplay = true, GetSlotMulti = (team, iid, unitId, includeShare) => FindSandboxSlot(sandboxes, team, iid, unitId, includeShare) };
            for (int teamIndex = 0; teamIndex < teams.Count; teamIndex++)
            {
                TeamEns team = teams[teamIndex]; TeamEns sandbox = sandboxes[teamIndex]; List<int> slots = new List<int>();
                // The planet slot is left out. Slots are replayed in ascending key order so the
                // result does not depend on dictionary order.
                foreach (string key in team.Slots.Keys) if (team.Slots.QueryLong(key, 0) > 0 && UnitSlotConfig.KEY(key) != PlanetSlot) slots.Add(UnitSlotConfig.KEY(key));
                slots.Sort();
                foreach (int slot in slots)
                {
                    UnitEns unit = player.GetUnit(team.Slots.QueryLong(UnitSlotConfig.KEY(slot), 0));
                    UnitSlotConfig slotConfig = UnitSlotConfigCategory.Instance.Get(slot);
                    // Reinforcement slots fail when the config forbids assists. Armor and turret
                    // slots fail only when the config limits counts and forbids that type.
                    if (slotConfig == null || (teamConfigs[teamIndex].NoAssist && slotConfig.UnitType == UnitType.Reinforcements) || (teamConfigs[teamIndex].IsLimitNum && ((teamConfigs[teamIndex].NoArmor && slotConfig.UnitType == UnitType.Armor) || (teamConfigs[teamIndex].NoTurret && slotConfig.UnitType == UnitType.Turret)))) return Fail("万灯演武编队包含玩法禁用槽位", out error);
                    TeamUnitUpRuleResult ruleResult = TeamUnitUpRuleService.Validate(player, team, sandbox, unit, slot, context);
                    if (!ruleResult.Success) return Fail(ruleResult.Error, out error);
                    // The sandbox is updated after each passing unit, so later units in this and
                    // later teams see it as already placed.
                    sandbox.Slots.SetLong(UnitSlotConfig.KEY(slot), unit.IID); sandbox.IID2Slot[unit.IID] = slot; sandbox.ID2Unit[unit.UnitId] = unit.IID;
                }
                // The battle team data is fetched by team type and must still hold a planet and a
                // hero.
                DData full = player.GetBattleTeamDb(teamConfigs[teamIndex].TeamType, 60);
                if (!HasFormation(full)) return Fail("万灯演武编队缺少堡垒或上阵单位", out error);
                fullTeams.Add(DDataHelper.CopyData(full));
            }
            return true;
        }
        /// <summary>
        /// Checks the snapshot's shape, collection and engram chips against the slots the player
        /// has unlocked, capped by the mode's config limits.
        /// </summary>
        private static bool ValidatePeripheral(Player player, RoleTeamConfig config, TeamPresetSnapshot snapshot, out string error)
        {
            error = null; int shapeSlots = player.IsUnlock(6) ? player.GetShapeUnlockSlot() : 0;
            int collectSlots = player.IsUnlock(7) ? player.GetCollectUnlockSlot() : 0;
            // With unlock 164, four engram slots are open; config.EngramSkill can only lower that
            // number.
            int engramSlots = player.IsUnlock(164) ? 4 : 0;
            if (config.IsLimitCastleSkill) shapeSlots = Math.Min(shapeSlots, config.CastleSkill);
            if (config.IsLimitCollectSkill) collectSlots = Math.Min(collectSlots, config.CollectSkill);
            if (config.EngramSkill > 0) engramSlots = Math.Min(engramSlots, config.EngramSkill);
            if (!ValidSkillSlots(snapshot.ShapeSkills, shapeSlots) || !ValidSkillSlots(snapshot.CollectionSkills, collectSlots)) return Fail("万灯演武技能重复或使用未开放槽位", out error);
            HashSet<long> engramIds = new HashSet<long>(); HashSet<int> configIds = new HashSet<int>();
            foreach (DData layout in snapshot.EngramForgeSkillLayout)
            {
                long itemIid = TeamPresetSnapshot.GetEngramForgeSkillIid(layout);
                if (itemIid <= 0) continue;
                int slot = TeamPresetSnapshot.GetEngramForgeSkillSlot(layout);
                EngramForgeItemEns item = player.Role.EngramForgeItems.Get(itemIid);
                // Each chip must exist and be used once. Its class must also be unique, and its
                // slot must be between 1 and the allowed count and active in the forge info.
                if (item == null || !engramIds.Add(itemIid) || !configIds.Add(item.ClassId) || slot < 1 || slot > engramSlots || !EngramForgeCustomConfigCategory.Instance.IsSlotActive(player.Role.EngramForgeInfo, slot)) return Fail("万灯演武芯片不存在、重复或使用未开放槽位", out error);
            }
            return true;
        }
        /// <summary>
        /// A skill at position i uses slot i: any non-zero skill at or past limit, or a repeated
        /// non-zero skill, fails. Zeros are empty slots. For example, with limit 2, [5,0,7] fails
        /// and [5,0] passes.
        /// </summary>
        private static bool ValidSkillSlots(List<int> skills, int limit)
        {
            if (skills == null) return true; HashSet<int> ids = new HashSet<int>();
            for (int index = 0; index < skills.Count; index++) if (skills[index] > 0 && (index >= limit || !ids.Add(skills[index]))) return false;
            return true;
        }
        /// <summary>
        /// Decides which preset conflicts this mode ignores: mutex conflicts pass when the matching
        /// mutex flag is off in the config.
        /// </summary>
        private static bool IgnorePresetOnlyConflict(TeamPresetConflictCode code, RoleTeamConfig config)
        {
            switch (code)
            {
                case TeamPresetConflictCode.HeroPartMutex: return !config.PartMutex;
                case TeamPresetConflictCode.HeroShapeTravelMutex: return !config.ShapeMutex;
                case TeamPresetConflictCode.HeroSkillMutex:
                case TeamPresetConflictCode.HeroRowFamilyConflict: return !config.SkillMutex;
                case TeamPresetConflictCode.HeroEngramMutex: return !config.EngramMutex;
                // These global and slot-validity conflicts are always ignored here, because
                // ValidatePeripheral and the unit replay check those areas in this mode's own way.
                case TeamPresetConflictCode.GlobalShapeInvalid:
                case TeamPresetConflictCode.GlobalCollectInvalid:
                case TeamPresetConflictCode.GlobalSkillInvalid:
                case TeamPresetConflictCode.GlobalEngramInvalid:
                case TeamPresetConflictCode.EngramForgeInvalidSlot:
                case TeamPresetConflictCode.HeroSkillUnsupported:
                    return true;
                // Any code not listed fails the formation.
                default: return false;
            }
        }
        /// <summary>
        /// Returns (slot, team No) from the first sandbox holding the unit, found by iid when
        /// positive and by unit id otherwise. It returns (0, 0) when none holds it.
        /// </summary>
        private static ValueTuple<int, int> FindSandboxSlot(List<TeamEns> teams, TeamEns current, long iid, int unitId, bool includeShare)
        {
            foreach (TeamEns team in teams)
            {
                // Without includeShare, only the asking team's own sandbox is searched.
                if (team == current || includeShare)
                {
                    int slot = iid > 0 ? team.GetSlot(iid) : team.GetSlotByUnitId(unitId);
                    if (slot != 0) return new ValueTuple<int, int>(slot, team.No);
                }
            }
            return new ValueTuple<int, int>(0, 0);
        }
        /// <summary>
        /// Requires a positive target and a formation with a planet and a hero whose current power
        /// is positive. The result is the power given by the scaling call, which must be positive.
        /// </summary>
        private static bool TryScale(DData team, long targetPower, out long power)
        {
            power = 0; if (targetPower <= 0 || !HasFormation(team) || TeamData.GetTempTeamPower(team) <= 0) return false;
            power = TeamData.GetTempTeamPower2Target(team, targetPower); return power > 0;
        }
        /// <summary>
        /// True only if "team"."SlotInfos" holds an occupied planet slot and at least one occupied
        /// slot of hero type; entries with UnitId 0 or less are ignored.
        /// </summary>
        private static bool HasFormation(DData full)
        {
            List<DData> slots = full?.QueryData("team")?.QueryDataList("SlotInfos", false); if (slots == null) return false;
            bool planet = false, hero = false;
            foreach (DData slotData in slots)
            {
                if (slotData.QueryInt("UnitId") <= 0) continue;
                int slot = slotData.QueryInt("Slot");
                if (slot == PlanetSlot) planet = true;
                UnitSlotConfig config = UnitSlotConfigCategory.Instance.Get(slot);
                if (config != null && config.UnitType.IsHero()) hero = true;
            }
            return planet && hero;
        }
        /// <summary>
        /// Builds a key from the Shape value and the sorted "slot:unitId" pairs. For example, Shape
        /// 3 with slots 101:12 and 10000:7 gives "3|10000:7|101:12" in ordinal order, the same in
        /// any slot order.
        /// </summary>
        private static string Fingerprint(DData full)
        {
            DData team = full.QueryData("team"); List<string> parts = new List<string>(); foreach (DData slot in team.QueryDataList("SlotInfos", false)) parts.Add(slot.QueryInt("Slot") + ":" + slot.QueryInt("UnitId")); parts.Sort(StringComparer.Ordinal); var builder = new System.Text.StringBuilder(); builder.Append(team.QueryInt("Shape")); foreach (string part in parts) builder.Append('|').Append(part); return builder.ToString();
        }
        /// <summary>
        /// Sets the error and returns false, so callers can fail in one statement.
        /// </summary>
        private static bool Fail(string message, out string error) { error = message; return false; }
    }
}
