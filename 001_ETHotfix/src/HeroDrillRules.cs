/*
 * Decides which heroes and drill items of an activity are valid, and tracks a player's viewing
 * progress and reward claims for them. Items and Heroes rebuild their lists from the config
 * categories on every call, and any hero whose item set fails validation is dropped. Viewed items
 * become a bit mask that is compared against the complete mask. Progress lives in Theme fields
 * keyed by the theme's StartTime and Loops, while claims are also kept in the PlayerProfile.
 * MatchesContent compares a snapshot with the current configs, and SkinTrial picks the display
 * config whose dress can be tried.
 */
using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    public static class HeroDrillRules
    {
        /// <summary>
        /// A hero is usable only with 5 or 6 items; Items returns null for any other count.
        /// </summary>
        public const int MinItemCount = 5;
        public const int MaxItemCount = 6;

        /// <summary>
        /// These are the field names under which progress is stored in the Theme;
        /// ClaimedProfileField is stored on the PlayerProfile.
        /// </summary>
        public const string OpenedField = "hd_open";
        public const string PeriodField = "hd_prd";
        public const string ViewedField = "hd_view";
        public const string ClaimedProfileField = "hdclaim";

        public static HeroDrillActivityConfig Mapping(int activityId) { return HeroDrillActivityConfigCategory.Instance.Get(activityId); }

        /// <summary>
        /// Returns null for the whole hero if any item fails, so callers treat null as an unusable
        /// hero. After sorting, Order must run 1..n with no gaps or repeats; for example, orders
        /// 1,2,3,5,6 fail at index 3.
        /// </summary>
        public static List<HeroDrillItemConfig> Items(int hero)
        {
            var list = new List<HeroDrillItemConfig>();
            foreach (var item in HeroDrillItemConfigCategory.Instance.Values) if (item.Hero == hero) list.Add(item);
            list.Sort((a, b) => a.Order.CompareTo(b.Order));
            if (list.Count < MinItemCount || list.Count > MaxItemCount) return null;
            for (int i = 0; i < list.Count; i++)
            {
                string ignored;
                // Besides these field checks, the presentation rules must also pass, and their
                // error text is discarded.
                if (list[i].Order != i + 1 || list[i].SelfLevel <= 0 || list[i].EnemyLevel <= 0 || list[i].HolyLevel < 0
                    || list[i].Map <= 0 || list[i].Duration <= 0 || list[i].Duration > 120 || string.IsNullOrEmpty(list[i].Name) || string.IsNullOrEmpty(list[i].Desc) || string.IsNullOrEmpty(list[i].Icon)
                    || !HeroDrillPresentationRules.Validate(list[i], out ignored)) return null;
            }
            return list;
        }

        // 卡池：Group+Sort 排序，跳过无效英雄。
        public static List<HeroDrillHeroConfig> Heroes(int group)
        {
            var list = new List<HeroDrillHeroConfig>();
            foreach (var hero in HeroDrillHeroConfigCategory.Instance.Values)
                if (hero.Group == group && UnitConfigCategory.Instance.Contains(hero.HeroId) && Items(hero.Id) != null) list.Add(hero);
            // Ties on Sort fall back to Id, so the order is deterministic.
            list.Sort((a, b) => { int c = a.Sort.CompareTo(b.Sort); return c != 0 ? c : a.Id.CompareTo(b.Id); });
            return list;
        }

        /// <summary>
        /// 为服务端识别回顾配置变化准备的核心内容比较：英雄池、有效英雄、档位、子配置和 bonus 都必须一致。
        /// </summary>
        public static bool MatchesContent(int group, DData snapshot)
        {
            // The comparison is positional: the snapshot's heroes, and each hero's items, must be
            // in the same order that Heroes and Items produce. An empty current pool never
            // matches.
            if (snapshot == null) return false;
            var expectedGroup = snapshot.QueryList<DData>("heroes");
            var actualGroup = Heroes(group);
            if (expectedGroup == null || actualGroup.Count == 0 || expectedGroup.Count != actualGroup.Count) return false;
            for (int i = 0; i < actualGroup.Count; i++)
            {
                var actualHero = actualGroup[i];
                var expectedHero = expectedGroup[i];
                if (expectedHero == null || expectedHero.QueryInt("Id") != actualHero.Id || expectedHero.QueryInt("HeroId") != actualHero.HeroId
                    || expectedHero.QueryInt("Group") != actualHero.Group || expectedHero.QueryInt("Sort") != actualHero.Sort
                    || expectedHero.QueryInt("BonusId1") != actualHero.BonusId1 || expectedHero.QueryInt("BonusNum1") != actualHero.BonusNum1)
                    return false;
                var expectedItems = expectedHero.QueryList<DData>("items");
                var actualItems = Items(actualHero.Id);
                // The snapshot's mask must fit the hero's item count; with 5 items it must be
                // 0..31.
                if (actualItems == null || expectedItems == null || expectedItems.Count != actualItems.Count || expectedHero.QueryInt("mask") < 0 || expectedHero.QueryInt("mask") > (1 << actualItems.Count) - 1) return false;
                for (int j = 0; j < actualItems.Count; j++)
                {
                    var item = actualItems[j];
                    var expectedItem = expectedItems[j];
                    if (expectedItem == null || expectedItem.QueryInt("Id") != item.Id || expectedItem.QueryInt("Hero") != actualHero.Id || expectedItem.QueryInt("Order") != item.Order || expectedItem.QueryInt("SelfLevel") != item.SelfLevel
                        || expectedItem.QueryInt("EnemyLevel") != item.EnemyLevel || expectedItem.QueryInt("Map") != item.Map || expectedItem.QueryInt("Seed") != item.Seed || expectedItem.QueryInt("Duration") != item.Duration
                        || expectedItem.QueryInt("HolyLevel") != item.HolyLevel || expectedItem.QueryInt("PlaybackStartTime") != item.PlaybackStartTime || expectedItem.QueryString("Name") != item.Name || expectedItem.QueryString("Desc") != item.Desc || expectedItem.QueryString("Icon") != item.Icon
                        || !HeroDrillPresentationRules.SameRules(item.SelfRules, expectedItem.QueryDataArray("SelfRules"))
                        || !HeroDrillPresentationRules.SameRules(item.EnemyRules, expectedItem.QueryDataArray("EnemyRules"))) return false;
                }
            }
            return true;
        }

        public static int GetCompleteMask(int hero)
        {
            var items = Items(hero);
            // There is one bit per item, so 5 items give 31 and 6 give 63. An invalid hero gives
            // 0, which IsComplete never accepts.
            return items == null ? 0 : (1 << items.Count) - 1;
        }

        public static bool IsComplete(int hero, int mask)
        {
            int complete = GetCompleteMask(hero);
            return complete > 0 && mask == complete;
        }

        /// <summary>
        /// Requires a ThemeDisplay that is opening and whose activity mapping exists, is enabled
        /// and has at least one valid hero.
        /// </summary>
        public static bool Available(Theme theme) { var mapping = theme == null ? null : Mapping(theme.ID); return theme is ThemeDisplay && theme.IsOpening() && mapping != null && mapping.Enabled && Heroes(mapping.Group).Count > 0; }

        /// <summary>
        /// Keys include StartTime and Loops, so a new run of the theme reads different keys. For
        /// example, StartTime 100, Loops 2, hero 0 and suffix "p" give "hd_100_2_0_p".
        /// </summary>
        public static string Key(Theme theme, int hero, string suffix) { return "hd_" + theme.StartTime + "_" + theme.Loops + "_" + hero + "_" + suffix; }
        /// <summary>
        /// The theme counts as opened if OpenedField holds the current key, or if a boolean flag
        /// stored under that key is set.
        /// </summary>
        public static bool Opened(Theme theme) { return theme != null && (theme.GetString(OpenedField) == Key(theme, 0, "opened") || theme.GetBoolean(Key(theme, 0, "opened"), false)); }
        static string Period(Theme theme) { return Key(theme, 0, "p"); }
        /// <summary>
        /// The viewed list counts only while PeriodField holds the current period key. Once the key
        /// changes, old entries are ignored until SetViewed resets them.
        /// </summary>
        static bool InPeriod(Theme theme) { return theme.GetString(PeriodField) == Period(theme); }
        static bool PeriodContains(Theme theme, string field, int value) { return InPeriod(theme) && theme.GetIntList(field) != null && theme.GetIntList(field).Contains(value); }
        /// <summary>
        /// Checks the period list by item id, or else a per-hero boolean key made of "w" plus the
        /// item id.
        /// </summary>
        public static bool Viewed(Theme theme, int hero, int item) { return PeriodContains(theme, ViewedField, item) || theme.GetBoolean(Key(theme, hero, "w" + item), false); }
        public static int Mask(Theme theme, int hero)
        {
            int value = 0;
            var items = Items(hero);
            if (items == null) return value;
            // Bits come from Order, while viewing is looked up by item Id; for example, viewing
            // the item with Order 3 sets bit 4.
            foreach (var item in items) if (Viewed(theme, hero, item.Id)) value |= 1 << (item.Order - 1);
            return value;
        }
        /// <summary>
        /// A null profile counts as claimed, so CanClaim refuses. The profile list holds hero
        /// config ids and carries no period key.
        /// </summary>
        public static bool Claimed(PlayerProfile profile, Theme theme, int hero) { return profile == null || (profile.GetIntList(ClaimedProfileField) != null && profile.GetIntList(ClaimedProfileField).Contains(hero)) || (theme != null && theme.GetBoolean(Key(theme, hero, "r"), false)); }
        /// <summary>
        /// When the period has changed, the old list is dropped before the new period is stamped.
        /// The stored list is copied before adding and then written back with Set. An item already
        /// present leaves the list unchanged.
        /// </summary>
        public static void SetViewed(Theme theme, int item) { if (!InPeriod(theme)) { theme.Remove(ViewedField); theme.SetString(PeriodField, Period(theme)); } var list = theme.GetIntList(ViewedField); if (list != null && list.Contains(item)) return; list = list == null ? new List<int>() : new List<int>(list); list.Add(item); theme.Set(ViewedField, list); }
        /// <summary>
        /// Uses the same copy-and-set pattern as SetViewed, and a repeat claim is ignored.
        /// </summary>
        public static void SetClaimed(PlayerProfile profile, int hero) { var list = profile.GetIntList(ClaimedProfileField); if (list != null && list.Contains(hero)) return; list = list == null ? new List<int>() : new List<int>(list); list.Add(hero); profile.Set(ClaimedProfileField, list); }
        public static bool CanClaim(PlayerProfile profile, Theme theme, HeroDrillHeroConfig hero)
        {
            // Requires every item to be viewed, no earlier claim, and at least one bonus.
            return hero != null && IsComplete(hero.Id, Mask(theme, hero.Id)) && !Claimed(profile, theme, hero.Id) && hero.GetBonusInfos().Count > 0;
        }
        public static bool Unclaimed(PlayerProfile profile, Theme theme, HeroDrillHeroConfig hero)
        {
            // Unlike CanClaim, this does not require completion, so HasUnclaimed reports any hero
            // that still has a bonus to claim.
            return hero != null && hero.GetBonusInfos().Count > 0 && !Claimed(profile, theme, hero.Id);
        }
        public static bool HasUnclaimed(PlayerProfile profile, Theme theme)
        {
            if (!Available(theme)) return false;
            foreach (var hero in Heroes(Mapping(theme.ID).Group)) if (Unclaimed(profile, theme, hero)) return true;
            return false;
        }

        public static ThemeDisplayBaseConfig SkinTrial(ThemeDisplay theme, int dress)
        {
            // Returns the first display config, in category order, that has the requested dress,
            // whose chapter config has positive Self, Enemy and Map, and whose UnitId is a HeroId
            // in the current pool.
            if (dress <= 0 || !Available(theme)) return null;
            var heroes = Heroes(Mapping(theme.ID).Group);
            foreach (ThemeConfig config in theme.GetCategory().Values)
            {
                var display = config as ThemeDisplayBaseConfig;
                if (display == null || display.Dress != dress) continue;
                var baseConfig = theme.GetConfig().GetCategory2<ThemeDisplayBaseChapterConfigCategory>()?.GetConfig(display.Cond) as ThemeDisplayBaseChapterConfig;
                if (baseConfig == null || baseConfig.Self <= 0 || baseConfig.Enemy <= 0 || baseConfig.Map <= 0) continue;
                foreach (var hero in heroes) if (hero.HeroId == display.UnitId) return display;
            }
            return null;
        }

        /// <summary>只放行当前可试玩皮肤对应的条件。</summary>
        public static bool IsSkinTrialCondition(ThemeDisplay theme, int cond)
        {
            if (!Available(theme)) return false;
            foreach (ThemeConfig config in theme.GetCategory().Values)
            {
                var display = config as ThemeDisplayBaseConfig;
                // Configs are compared by reference, so when several displays share a dress, only
                // the one SkinTrial returns opens its condition.
                if (display != null && display.Cond == cond && SkinTrial(theme, display.Dress) == display) return true;
            }
            return false;
        }
    }
}
