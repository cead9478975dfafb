/*
 * Builds and checks the reward, level, blessing, guard and box data for a themed activity, and
 * keeps a shared progress counter in sync across players. Validate cross-checks every related
 * config table and throws InvalidOperationException on the first inconsistency, so the other
 * helpers can assume a consistent table set. Rewards turns a config row into a DData map of item
 * id to summed amount, and Give grants such a map to a role. ThemeRushModuleSystem collects
 * progress changes in SyncDirties and pushes each one to every online role on Update.
 */
using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Stateless helpers. Each level lookup re-reads and re-sorts the level table, so callers in
    /// loops pay that cost each time.
    /// </summary>
    public static class WandengSettings
    {
        public const int ThemeType = 263;
        public const string RewardLog = "\u4e07\u706f\u6f14\u6b66";
        public static int GuardDailyWins => 5;
        /// <summary>
        /// Read from CommonConfig on every access, so Validate checks whatever that config
        /// currently holds.
        /// </summary>
        public static int[] GuardSlotQualities => CommonConfig.WandengGuardSlotQualities;
        public static int NewServerGraceSeconds => 1800;
        public static int GuardSnapshotMaxAgeSeconds => 86400;
        public static int GuardMatchSampleLimit => 20;
        public static int GuardRobotTryLimit => 10;
        public static int TrialTeamGroup => 2004;
        public static int GuardTeamId => 2007;
        public static int LegionRankType => 1022;

        /// <summary>
        /// Always returns a new instance, empty when source is null, so callers can change the
        /// result without touching the source.
        /// </summary>
        public static DData Copy(DData source)
        {
            DData copy = new DData();
            if (source != null) DDataHelper.CopyEx(copy, source);
            return copy;
        }

        /// <summary>
        /// First checks the five BonusIdN/BonusNumN column pairs: each id and count must both be
        /// zero or both positive, and a positive id must exist in ItemConfigCategory. The returned
        /// map is then built only from GetBonusInfos. A null list yields an empty map.
        /// </summary>
        public static DData Rewards(IConfig config)
        {
            DData rewards = new DData();
            for (int index = 1; index <= 5; index++)
            {
                int id = config.QueryInt("BonusId" + index);
                int amount = config.QueryInt("BonusNum" + index);
                // The first test is a mismatch check: id 5 with count 0, or id 0 with count 3,
                // both fail here.
                if (id > 0 != amount > 0 || id < 0 || amount < 0 ||
                    id > 0 && ItemConfigCategory.Instance.Get(id) == null)
                    throw new InvalidOperationException(
                        $"{config.GetType().Name} \u5956\u52b1\u7b2c{index}\u9879ID\u6216\u6570\u91cf\u65e0\u6548");
            }
            var list = config.GetBonusInfos();
            if (list == null) return rewards;
            foreach (var item in list)
            {
                if (item.ClassId <= 0 || item.Amount <= 0)
                    throw new InvalidOperationException("\u4e07\u706f\u5956\u52b1\u914d\u7f6e\u65e0\u6548");
                var key = item.ClassId.ToString();
                // Duplicate class ids are merged. Entries (1001, 5) and (1001, 3) give "1001" → 8.
                // The checked addition throws OverflowException instead of wrapping.
                rewards.SetLong(key, checked(rewards.QueryLong(key) + item.Amount));
            }
            return rewards;
        }

        /// <summary>
        /// A null map grants nothing. Keys are item ids as strings and values are long amounts,
        /// which is the shape Rewards produces.
        /// </summary>
        public static void Give(Role role, DData rewards)
        {
            if (rewards == null) return;
            foreach (var item in rewards)
            {
                // Every entry is checked before anything is granted, so one bad key or amount
                // aborts the whole grant rather than leaving it half given. Amounts must fit in
                // 1..int.MaxValue because GiveBonus takes an int.
                if (rewards.QueryLong(item.Key) <= 0L ||
                    rewards.QueryLong(item.Key) > int.MaxValue || !int.TryParse(item.Key, out int id) ||
                    ItemConfigCategory.Instance.Get(id) == null)
                    throw new InvalidOperationException(
                        "\u4e07\u706f\u5956\u52b1\u5feb\u7167\u65e0\u6548\u6216\u6570\u91cf\u6ea2\u51fa");
            }
            foreach (var item in rewards)
                role.GiveBonus(int.Parse(item.Key), checked((int)rewards.QueryLong(item.Key)), RewardLog);
        }

        /// <summary>
        /// Keeps only rows with Loops equal to 0 and returns them sorted by No ascending. Level,
        /// Stage, Recommend and Validate all rely on this order.
        /// </summary>
        public static List<WandengLevelConfig> Levels()
        {
            var list = new List<WandengLevelConfig>();
            foreach (WandengLevelConfig config in WandengLevelConfigCategory.Instance.Values)
            {
                if (config.Loops == 0) list.Add(config);
            }
            list.Sort((a, b) => a.No.CompareTo(b.No));
            return list;
        }

        /// <summary>
        /// Linear search over the sorted list. Returns null when no row has that number.
        /// </summary>
        public static WandengLevelConfig Level(int number)
        {
            foreach (var config in Levels())
            {
                if (config.No == number) return config;
            }
            return null;
        }

        /// <summary>
        /// Returns the stage of the first level above highest, i.e. the next level to play. With
        /// levels 1–5 at stage 1 and 6–10 at stage 2, highest 5 gives stage 2. If highest is at or
        /// past the last level, it falls back to 3.
        /// </summary>
        public static int Stage(int highest)
        {
            foreach (var config in Levels())
            {
                if (config.No > highest) return config.Stage;
            }
            return 3;
        }

        /// <summary>
        /// Only stage-1 levels are candidates, which matches Validate forcing RecommendPower to -1
        /// beyond stage 1. Because the list ascends, the last fitting level wins. With no best
        /// level and power 5000 against RecommendPower 1000, 3000 and 8000 for levels 1–3, the
        /// result is 2. With no fit, the result is 1.
        /// </summary>
        public static int Recommend(long power, int bestLevel)
        {
            int recommend = 1;
            foreach (var config in Levels())
            {
                if (config.Stage != 1) continue;
                // A player with a recorded best level is matched by that level. Otherwise the
                // match is by power, and a negative RecommendPower never fits.
                bool fit = bestLevel > 0
                    ? config.No <= bestLevel
                    : config.RecommendPower >= 0 && config.RecommendPower <= power;
                if (fit) recommend = config.No;
            }
            return recommend;
        }

        /// <summary>
        /// Counts calendar days from the start day, 1-based. Same day gives 1. Day starts two days
        /// apart, a difference of 172800, give 3.
        /// </summary>
        public static int ActivityDay(long start, long now)
        {
            return (DateMgr.Game.GetDayStartTime(now) - DateMgr.Game.GetDayStartTime(start)) / 86400 + 1;
        }

        /// <summary>
        /// Groups box rows by Quality into entries holding "need" (the contribution threshold) and
        /// "rows" (id, weight and reward map per row). Any Rewards failure propagates.
        /// </summary>
        public static DData BoxPools()
        {
            DData pools = new DData();
            foreach (WandengBoxConfig config in WandengBoxConfigCategory.Instance.Values)
            {
                var key = config.Quality.ToString();
                DData pool = pools.QueryData(key);
                // The first row of a quality sets the threshold, and every later row of that
                // quality must repeat it.
                if (pool == null)
                {
                    pool = new DData("need", config.NeedContribution,
                        "rows", new List<DData>());
                    pools.SetData(key, pool);
                }
                else if (pool.QueryInt("need") != config.NeedContribution)
                    throw new InvalidOperationException(
                        $"WandengBoxConfig {config.Id} \u540c\u54c1\u8d28\u95e8\u69db\u4e0d\u4e00\u81f4");
                // This check runs after the pool entry is created, but it throws anyway, so the
                // map is never returned with a bad quality.
                if (config.Quality < 1 || config.Quality > 4)
                    throw new InvalidOperationException("\u4e07\u706f\u5b9d\u7bb1\u54c1\u8d28\u987b\u4e3a1\u52304");
                pool.QueryDataList("rows").Add(new DData("id", config.Id,
                    "weight", config.Weight, "bonus", Rewards(config)));
            }
            return pools;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first problem. themeId selects the rank
        /// reward group and must be positive.
        /// </summary>
        public static void Validate(int themeId)
        {
            if (GuardDailyWins <= 0 || GuardSlotQualities == null ||
                GuardSlotQualities.Length != 3 || NewServerGraceSeconds < 0 ||
                GuardSnapshotMaxAgeSeconds <= 0 || GuardMatchSampleLimit <= 0 ||
                GuardRobotTryLimit <= 0)
                throw new InvalidOperationException("\u4e07\u706fCommon\u53c2\u6570\u4e0d\u5b8c\u6574");
            // Guard slots must be exactly qualities 1, 2, 3 in that order. Later code iterates
            // them and calls Guard for each.
            for (int index = 0; index < 3; index++)
            {
                if (GuardSlotQualities[index] != index + 1)
                    throw new InvalidOperationException(
                        "\u4e07\u706f\u5b88\u536b\u4e09\u69fd\u54c1\u8d28\u5e94\u4f9d\u6b21\u4e3a\u84dd\u3001\u7d2b\u3001\u6a59\uff081,2,3\uff09");
            }
            // The trial group must have exactly three team configs, and the guard team must exist
            // on its own.
            var teams = RoleTeamConfigCategory.Instance.GetConfigs(TrialTeamGroup);
            if (teams == null || teams.Count != 3 ||
                RoleTeamConfigCategory.Instance.Get(GuardTeamId) == null)
                throw new InvalidOperationException(
                    "\u4e07\u706fRoleTeam\u9700\u8981\u4e09\u961f\u8bd5\u70bc\u53ca\u72ec\u7acb\u5b88\u536b\u961f");
            var levels = Levels();
            int expected = 0;
            int expectedStage = 1;
            var stages = new HashSet<int>();
            foreach (WandengLevelConfig level in levels)
            {
                // Levels must be numbered 1, 2, 3… without gaps. Stage may stay the same or rise
                // by one, up to 3. Each level lists one enemy team and one power per stage.
                if (level.No != ++expected || level.Stage < expectedStage ||
                    level.Stage > expectedStage + 1 || level.Stage > 3 ||
                    level.EnemyTeamIds == null || level.EnemyPowers == null ||
                    level.EnemyTeamIds.Length != level.Stage ||
                    level.EnemyPowers.Length != level.Stage)
                    throw new InvalidOperationException(
                        $"WandengLevelConfig {level.Id} \u9636\u6bb5/\u7b49\u7ea7/\u654c\u961f\u6570\u91cf\u65e0\u6548");
                // Since expectedStage starts at 1 and stages never drop, a table starting at stage
                // 2 can only reach {2,3} and fails the three-stage check below.
                expectedStage = level.Stage;
                stages.Add(expectedStage);
                for (int j = 0; j < expectedStage; j++)
                {
                    if (!WandengBattleHelper.TryGetTrialEnemyConfig(level.EnemyTeamIds[j], out _) ||
                        level.EnemyPowers[j] <= 0)
                        throw new InvalidOperationException(
                            $"WandengLevelConfig {level.Id} \u7ae0\u8282\u654c\u961f {level.EnemyTeamIds[j]} \u9635\u5bb9/\u6218\u529b\u65e0\u6548");
                }
                // Stage 2 and 3 levels must carry -1 so that Recommend never points into them.
                if (expectedStage > 1 && level.RecommendPower != -1)
                    throw new InvalidOperationException(
                        "\u63a8\u8350\u4e0d\u80fd\u8de8\u5230\u7b2c\u4e8c\u3001\u4e09\u9636\u6bb5");
            }
            if (stages.Count != 3)
                throw new InvalidOperationException(
                    "\u4e07\u706f\u7b49\u7ea7\u8868\u672a\u8865\u9f50\u4e09\u4e2a\u9636\u6bb5");
            // Sized 8 so slots 1..7 index directly. Index 0 stays unused.
            var slotCounts = new int[8];
            var slotRequire = new Dictionary<int, string>();
            foreach (WandengBlessConfig config in WandengBlessConfigCategory.Instance.Values)
            {
                if (config.Slot < 1 || config.Slot > 7 || config.OpenDay < 1 ||
                    config.OpenDay > 10 || config.RequireLevel < 0)
                    throw new InvalidOperationException(
                        $"WandengBlessConfig {config.Id} \u89e3\u9501\u6761\u4ef6\u65e0\u6548");
                slotCounts[config.Slot]++;
                var require = $"{config.OpenDay}:{config.RequireLevel}";
                // All three candidates in a slot must share the same OpenDay and RequireLevel
                // pair, compared as "day:level" text.
                if (slotRequire.TryGetValue(config.Slot, out string oldRequire) && oldRequire != require)
                    throw new InvalidOperationException(
                        "\u540c\u4e00\u8d50\u798f\u4f4d\u4e09\u4e2a\u5019\u9009\u7684\u5f00\u653e\u6761\u4ef6\u5fc5\u987b\u4e00\u81f4");
                slotRequire[config.Slot] = require;
                // Placeholder candidates must have SkillId 0. Real ones need a positive SkillId.
                if (config.IsPlaceholder ? config.SkillId != 0 : config.SkillId <= 0)
                    throw new InvalidOperationException(
                        $"WandengBlessConfig {config.Id} \u6280\u80fd\u914d\u7f6e\u65e0\u6548");
            }
            // Exactly three candidates are required for each of the seven slots. Counts were
            // range-checked above, so indexing is in bounds.
            for (int slot = 1; slot <= 7; slot++)
            {
                if (slotCounts[slot] != 3)
                    throw new InvalidOperationException(
                        "\u4e07\u706f\u8d50\u798f\u9700\u4e03\u4f4d\u5404\u4e09\u4e2a\u5019\u9009");
            }
            foreach (var quality in GuardSlotQualities)
            {
                var guard = Guard(quality);
                if (guard == null || guard.PowerRate <= Fix64.zero ||
                    guard.MatchErrors == null || guard.MatchErrors.Length == 0 ||
                    guard.RobotTeamIds == null || guard.RobotTeamIds.Length == 0 ||
                    Rewards(guard).Count == 0)
                    throw new InvalidOperationException(
                        $"WandengGuardConfig \u54c1\u8d28{quality}\u914d\u7f6e\u4e0d\u5b8c\u6574");
                // Starting below zero lets the first error be exactly 0. Every later error must be
                // strictly greater and at most 1.
                var lastError = -Fix64.one;
                foreach (var error in guard.MatchErrors)
                {
                    if (error < Fix64.zero || error > Fix64.one || error <= lastError)
                        throw new InvalidOperationException(
                            $"WandengGuardConfig {guard.Id} \u8bef\u5dee\u987b\u9012\u589e\u4e14\u57280\u52301\u4e4b\u95f4");
                    lastError = error;
                }
                foreach (var teamId in guard.RobotTeamIds)
                {
                    if (TeamConfigCategory.Instance.Get(teamId) == null)
                        throw new InvalidOperationException(
                            $"\u5b88\u536b\u673a\u5668\u4eba\u0054\u0065\u0061\u006d\u0043\u006f\u006e\u0066\u0069\u0067 {teamId}\u4e0d\u5b58\u5728");
                }
            }
            var pools = BoxPools();
            int last = -1;
            for (int quality = 1; quality <= 4; quality++)
            {
                var pool = pools.QueryData(quality.ToString());
                // Qualities 1–4 must all exist with strictly rising thresholds, and quality 1 must
                // start at 0. Thresholds 0, 100, 300, 600 pass, and 0, 100, 100 fails at quality
                // 3.
                if (pool == null || pool.QueryInt("need") <= last ||
                    (quality == 1 && pool.QueryInt("need") != 0))
                    throw new InvalidOperationException(
                        "\u4e07\u706f\u56db\u54c1\u8d28\u7bb1\u95e8\u69db\u65e0\u6548");
                last = pool.QueryInt("need");
                // Each box row needs a positive weight and a non-empty reward map.
                foreach (DData row in pool.QueryDataList("rows", false))
                {
                    if (row.QueryInt("weight") <= 0 || row.QueryData("bonus").Count == 0)
                        throw new InvalidOperationException(
                            "\u4e07\u706f\u5b9d\u7bb1\u6743\u91cd\u6216\u5956\u52b1\u4e3a\u7a7a");
                }
            }
            // Task rows and both rank tables are checked with the same helpers. The label only
            // changes the exception text.
            ValidateTasks(WandengTaskConfigCategory.Instance.Values);
            ValidateRanks(WandengPlayerRankConfigCategory.Instance.Values, themeId, "\u4e2a\u4eba");
            ValidateRanks(WandengLegionRankConfigCategory.Instance.Values, themeId, "\u519b\u56e2");
            // The theme pool row for ThemeType must name exactly these config, task, entity and
            // handler types.
            var themePool = ThemePoolConfigCategory.Instance.Get(ThemeType);
            if (themePool == null || themePool.Config != nameof(WandengLevelConfig) ||
                themePool.Task != nameof(WandengTaskConfig) ||
                themePool.Config2 != nameof(WandengBlessConfig) ||
                themePool.Config3 != nameof(WandengGuardConfig) ||
                themePool.Config4 != nameof(WandengBoxConfig) ||
                themePool.Entity != "Wandeng" || themePool.Handler != "Theme_Wandeng" ||
                themePool.ZoneHandler != "ZTheme_Wandeng")
                throw new InvalidOperationException($"ThemePool{ThemeType}\u5173\u8054\u672a\u8865\u9f50");
        }

        /// <summary>
        /// Every task row must use TaskId 2013, a positive Cond, zeroed TaskArg, Group and Reset
        /// fields, and at least one reward.
        /// </summary>
        static void ValidateTasks(IEnumerable<ThemeTaskConfig> rows)
        {
            foreach (ThemeTaskConfig config in rows)
            {
                if (config.Cond <= 0 || config.TaskArg != 0 || config.Group != 0 ||
                    config.TaskId != 2013 ||
                    config.Reset != 0 || Rewards(config).Count == 0)
                    throw new InvalidOperationException(
                        $"WandengTaskConfig {config.Id} \u4ecd\u6709\u6a21\u677f\u5b57\u6bb5\u6216\u5956\u52b1\u672a\u8865\u9f50");
            }
        }

        /// <summary>
        /// Only rows whose Group equals themeId are checked, sorted by Max. Their rank ranges must
        /// tile from 1 with no gaps.
        /// </summary>
        static void ValidateRanks(IEnumerable<RankBonusConfig> rows, int themeId, string label)
        {
            if (themeId <= 0)
                throw new InvalidOperationException(
                    "\u4e07\u706f\u6392\u884c\u5956\u52b1\u7f3a\u5c11\u6709\u6548\u6d3b\u52a8ID");
            var list = new List<RankBonusConfig>();
            foreach (RankBonusConfig config in rows)
            {
                if (config.Group == themeId) list.Add(config);
            }
            list.Sort((a, b) => a.Max.CompareTo(b.Max));
            long expected = 1;
            bool ended = false;
            foreach (RankBonusConfig config in list)
            {
                // Each row must start right after the previous one ends. Min is either the last
                // rank, at least Max, or 0 for an open end, and 0 must be the final row. Rows (Max
                // 1, Min 1), (2, 10), (11, 0) pass, and a row after (11, 0) fails.
                if (ended || config.Max != expected ||
                    (config.Min != 0 && config.Min < config.Max) ||
                    Rewards(config).Count == 0)
                    throw new InvalidOperationException(
                        $"\u4e07\u706f{label}\u6392\u884c\u5956\u8868{config.Id}\uff08Group={themeId}\uff09\u540d\u6b21\u533a\u95f4\u6216\u5956\u52b1\u65e0\u6548");
                ended = config.Min == 0;
                expected = config.Min + 1;
            }
            // Checked after the loop, so a theme with no matching rows fails even though the loop
            // had nothing to reject.
            if (list.Count == 0)
                throw new InvalidOperationException(
                    $"\u4e07\u706f{label}\u6392\u884c\u5956\u8868\u7f3a\u5c11\u6d3b\u52a8\u5206\u7ec4Group={themeId}");
        }

        /// <summary>
        /// Returns the first row with that quality in table order, or null when none exists.
        /// Validate requires one for each guard slot quality.
        /// </summary>
        public static WandengGuardConfig Guard(int quality)
        {
            foreach (WandengGuardConfig config in WandengGuardConfigCategory.Instance.Values)
            {
                if (config.Quality == quality) return config;
            }
            return null;
        }
    }

    public static class ThemeRushModuleSystem
    {
        /// <summary>
        /// Each dirty progress record is broadcast to every online role, then the set is cleared.
        /// Without the clear, the same values would be resent on every call.
        /// </summary>
        public static void Update(this ThemeRushModule self)
        {
            foreach (ThemeRushData progress in self.SyncDirties)
            {
                SingleComponent<PlayerComponent>.Instance.BroadcastAction(role => self.OnUpdate(role, progress),
                    nameof(ThemeRushModule));
            }
            self.SyncDirties.Clear();
        }

        /// <summary>
        /// Roles that lack a theme with this id are skipped. Others copy the shared value into
        /// ShareProgValue.
        /// </summary>
        static void OnUpdate(this ThemeRushModule self, Role role, ThemeRushData data)
        {
            Theme theme = role.GetTheme(data.ThemeId);
            if (theme != null) theme.ShareProgValue = data.ProgValue;
        }

        public static void AddProgress(this ThemeRushModule self, Theme theme, int prog)
        {
            // Adds only when GetWorking returns a record for the theme id. Otherwise the progress
            // is dropped.
            ThemeRushData rush = self.GetWorking(theme.ID);
            if (rush != null) rush.ProgValue += prog;
        }

        public static int GetProgress(this ThemeRushModule self, Theme theme)
        {
            // Looks up by id and start time and reports 0 when no record matches.
            ThemeRushData rush = self.GetValue(theme.ID, theme.StartTime);
            return rush != null ? rush.ProgValue : 0;
        }
    }
}
