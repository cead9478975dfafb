/*
 * Checks the presentation rules of a drill item, picks the rule that applies to a unit, and
 * decides whether that rule lets a skill be used. Validate walks each camp's rule array through
 * small field checkers. Each checker shares Fail, which writes the message into error and returns
 * false, so the checks chain with && and ||. Match and AllowsSkill read the same rule objects at
 * run time. SameRules deep-compares rule arrays so that unchanged content can be recognised.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>回顾演示规则校验。</summary>
    public static class HeroDrillPresentationRules
    {
        /// <summary>
        /// These are pipe-delimited whitelists, and CheckKeys searches them for "|key|", so a key
        /// passes only as a whole entry. For example, "Skills" fails because "|Skills|" is not
        /// inside "|DisableSkills|".
        /// </summary>
        const string RuleKeys = "|UnitId|Slot|IncludeSummons|EnabledSkills|DisabledSkills|DisableSkills|DisableAttack|InitialCooldown|InitialHpPercent|Buffs|";
        const string BuffKeys = "|BuffId|BuffIID|Value|Duration|CheckTime|DelayTime|MaxCount|OnceCount|";

        public static bool Validate(HeroDrillItemConfig item, out string error)
        {
            if (item == null) return Fail("演示配置不能为空", out error);
            if (!ValidatePlaybackStart(item.PlaybackStartTime, item.Duration, out error)) return false;
            // SelfRules is checked before EnemyRules, and checking stops at the first failure. Any
            // exception thrown by the DData queries or config lookups becomes an error message
            // instead of escaping.
            try { return Validate(item.SelfRules, "SelfRules", out error) && Validate(item.EnemyRules, "EnemyRules", out error); }
            catch (Exception e) { return Fail("演示规则解析失败: " + e.Message, out error); }
        }

        public static bool ValidatePlaybackStart(int start, int duration, out string error)
        {
            error = null;
            // && binds tighter than ||, so the range test runs first and Fail runs only when it is
            // false. For example, Duration 30 accepts start 0..29, while start 30 or Duration 121
            // fails.
            return duration > 0 && duration <= 120 && start >= 0 && start < duration || Fail("PlaybackStartTime 必须为 0..Duration-1 的整数秒；Duration 必须为 1..120 秒", out error);
        }

        public static bool Validate(DData[] rules, string camp, out string error)
        {
            error = null;
            // A missing rule array means there are no rules and is valid, but a null element
            // inside the array is not.
            if (rules == null) return true;
            for (int index = 0; index < rules.Length; index++)
            {
                var r = rules[index]; string p = camp + "[" + index + "]";
                if (r == null) return Fail(p + " 必须是对象", out error);
                // Every key is optional, because each checker passes when its key is absent; only
                // the values that are present are type- and range-checked.
                if (!CheckKeys(r, RuleKeys, p, out error) || !Integer(r, "UnitId", 1, int.MaxValue, p, out error) || !Integer(r, "Slot", 1, int.MaxValue, p, out error)
                    || !Boolean(r, "IncludeSummons", p, out error) || !Boolean(r, "DisableSkills", p, out error) || !Boolean(r, "DisableAttack", p, out error)
                    || !Number(r, "InitialCooldown", 0, 120, p, out error) || !Number(r, "InitialHpPercent", 0, 100, p, out error) || !Skills(r, "EnabledSkills", p, out error)
                    || !Skills(r, "DisabledSkills", p, out error)) return false;
                int unitId = r.QueryInt("UnitId");
                // Existence is checked only for a positive id, and a validated UnitId that is
                // present is at least 1.
                if (unitId > 0 && !UnitConfigCategory.Instance.Contains(unitId)) return Fail(p + ".UnitId 不存在: " + unitId, out error);
                // Match returns the first rule that fits. A later rule whose UnitId and Slot both
                // overlap an earlier rule could never be reached for the shared units, so such
                // pairs are rejected.
                for (int earlier = 0; earlier < index; earlier++)
                {
                    if (Overlap(r.QueryInt("UnitId"), rules[earlier].QueryInt("UnitId")) && Overlap(r.QueryInt("Slot"), rules[earlier].QueryInt("Slot")))
                        return Fail(p + " 与第 " + earlier + " 条规则选择范围重叠", out error);
                }
                if (r.ContainsKey("Buffs"))
                {
                    // The raw value is checked element by element before QueryDataArray, so an
                    // entry that is not an object gets a message with its index.
                    var rawBuffs = r["Buffs"] as IList;
                    if (rawBuffs == null) return Fail(p + ".Buffs 必须是数组", out error);
                    for (int rawIndex = 0; rawIndex < rawBuffs.Count; rawIndex++)
                        if (!(rawBuffs[rawIndex] is DData)) return Fail(p + ".Buffs[" + rawIndex + "] 必须是对象", out error);
                    var buffs = r.QueryDataArray("Buffs");
                    if (buffs == null) return Fail(p + ".Buffs 必须是对象数组", out error);
                    for (int buffIndex = 0; buffIndex < buffs.Length; buffIndex++)
                    {
                        var b = buffs[buffIndex]; string bp = p + ".Buffs[" + buffIndex + "]";
                        if (b == null) return Fail(bp + " 必须是对象", out error);
                        if (!CheckKeys(b, BuffKeys, bp, out error) || !Integer(b, "BuffId", 1, int.MaxValue, bp, out error) || !Integer(b, "BuffIID", 1, int.MaxValue - 1, bp, out error)
                            || !Number(b, "Value", -1000000000, 1000000000, bp, out error) || !Number(b, "Duration", 0, 120, bp, out error) || !Number(b, "CheckTime", 0, 120, bp, out error)
                            || !Number(b, "DelayTime", 0, 120, bp, out error) || !Integer(b, "MaxCount", 0, 1000000, bp, out error) || !Integer(b, "OnceCount", 0, 1000000, bp, out error)) return false;
                        // BuffId is the only buff field that is required, and it must exist in
                        // UnitBuffConfig.
                        if (!b.ContainsKey("BuffId") || !UnitBuffConfigCategory.Instance.Contains(b.QueryInt("BuffId"))) return Fail(bp + ".BuffId 必填且必须存在于 UnitBuffConfig", out error);
                        // BuffIID values must be unique among the buffs of one rule; buffs without
                        // a BuffIID are not compared.
                        if (b.ContainsKey("BuffIID")) for (int earlier = 0; earlier < buffIndex; earlier++) if (buffs[earlier].ContainsKey("BuffIID") && buffs[earlier].QueryLong("BuffIID") == b.QueryLong("BuffIID")) return Fail(bp + ".BuffIID 在同一规则中重复", out error);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the first rule in array order whose UnitId and Slot are either absent or equal
        /// to the unit's. Summoned units match only rules with IncludeSummons true. Returns null
        /// when nothing matches.
        /// </summary>
        public static DData Match(DData[] rules, int unitId, int slot, bool summon)
        {
            if (rules == null) return null;
            foreach (var r in rules)
                if (r != null && (!summon || r.QueryBoolean("IncludeSummons")) && (!r.ContainsKey("UnitId") || r.QueryInt("UnitId") == unitId) && (!r.ContainsKey("Slot") || r.QueryInt("Slot") == slot)) return r;
            return null;
        }

        /// <summary>
        /// A null rule allows every skill. Precedence runs as follows: DisableSkills blocks all,
        /// then the DisabledSkills list blocks, then EnabledSkills acts as a whitelist when
        /// present. A present but empty EnabledSkills therefore allows nothing. A skill matches a
        /// list entry by its own id or by mainId.
        /// </summary>
        public static bool AllowsSkill(DData rule, int id, int mainId)
        {
            if (rule == null) return true;
            if (rule.QueryBoolean("DisableSkills")) return false;
            if (Contains(rule.QueryIntArray("DisabledSkills"), id, mainId)) return false;
            return !rule.ContainsKey("EnabledSkills") || Contains(rule.QueryIntArray("EnabledSkills"), id, mainId);
        }

        static bool Contains(int[] values, int id, int mainId)
        {
            if (values == null) return false;
            foreach (int value in values) if (value == id || value == mainId) return true;
            return false;
        }
        static bool Skills(DData data, string key, string path, out string error)
        {
            error = null;
            if (!data.ContainsKey(key)) return true;
            var raw = data[key] as IList; if (raw == null) return Fail(path + "." + key + " 必须是技能 ID 数组", out error);
            // Each entry is wrapped in a one-key DData so the Integer checker can be reused. The
            // entry must be a whole number of at least 1 that names a skill known to
            // UnitSkillConfigCategory.
            for (int index = 0; index < raw.Count; index++) { var item = new DData("id", raw[index]); if (!Integer(item, "id", 1, int.MaxValue, path + "." + key, out error)) return false; if (UnitSkillConfigCategory.Instance.GetSkill(item.QueryInt("id")) == null) return Fail(path + "." + key + " 技能不存在: " + item.QueryInt("id"), out error); }
            return true;
        }
        static bool CheckKeys(DData data, string keys, string path, out string error) { foreach (string key in data.Keys) if (keys.IndexOf("|" + key + "|", StringComparison.Ordinal) < 0) return Fail(path + " 未知字段: " + key, out error); error = null; return true; }
        static bool Boolean(DData data, string key, string path, out string error) { error = null; return !data.ContainsKey(key) || data[key] is bool || Fail(path + "." + key + " 必须是 true/false", out error); }
        /// <summary>
        /// Number runs first for type and range, and then the value must equal its floor: 3.0
        /// passes, 3.5 fails.
        /// </summary>
        static bool Integer(DData data, string key, double min, double max, string path, out string error) { return Number(data, key, min, max, path, out error) && (!data.ContainsKey(key) || data.QueryDouble(key) == Math.Floor(data.QueryDouble(key)) || Fail(path + "." + key + " 必须是整数", out error)); }
        static bool Number(DData data, string key, double min, double max, string path, out string error)
        {
            error = null; if (!data.ContainsKey(key)) return true; var raw = data[key];
            // Only these numeric runtime types count, so a numeric string such as "5" is rejected
            // here.
            if (!(raw is int || raw is long || raw is double || raw is float || raw is global::Fix64 || raw is global::Float)) return Fail(path + "." + key + " 必须是数值", out error);
            // Both bounds are inclusive; for example, InitialHpPercent accepts 0 and 100.
            double value = data.QueryDouble(key); return !double.IsNaN(value) && !double.IsInfinity(value) && value >= min && value <= max || Fail(path + "." + key + " 超出范围 " + min + ".." + max, out error);
        }
        /// <summary>
        /// 0 stands for any value: Overlap(0, 7) and Overlap(7, 7) are true, while Overlap(3, 7) is
        /// false.
        /// </summary>
        static bool Overlap(int a, int b) { return a == 0 || b == 0 || a == b; }
        static bool Fail(string text, out string error) { error = text; return false; }

        /// <summary>
        /// 双侧深度比较演示规则：本地与服务端当前核心内容相同则无需重发。
        /// </summary>
        public static bool SameRules(DData[] local, DData[] remote)
        {
            // Null and empty arrays count as the same content on either side.
            if ((local == null || local.Length == 0) && (remote == null || remote.Length == 0)) return true;
            return Same(local, remote);
        }
        /// <summary>
        /// Recurses through nested objects and lists. Objects must have the same key count, with
        /// every key present and matching on the other side. Lists must match index by index. Any
        /// other values are compared by ToString, so int 5 and long 5 count as equal.
        /// </summary>
        public static bool Same(object local, object remote)
        {
            if (local == null || remote == null) return local == remote;
            if (local is DData leftObject && remote is DData rightObject)
            {
                if (leftObject.Count != rightObject.Count) return false;
                foreach (string key in leftObject.Keys) if (!rightObject.ContainsKey(key) || !Same(leftObject[key], rightObject[key])) return false;
                return true;
            }
            if (local is IList left && remote is IList right)
            {
                if (left.Count != right.Count) return false;
                for (int i = 0; i < left.Count; i++) if (!Same(left[i], right[i])) return false;
                return true;
            }
            return local.ToString() == remote.ToString();
        }
    }
}
