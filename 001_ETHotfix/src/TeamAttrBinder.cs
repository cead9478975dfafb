/*
 * Builds a plan from one reference unit that says how each team attribute value lands on unit
 * attributes, then replays that plan on each unit. Create flattens the team's attribute groups
 * into parallel key and value lists and builds the normal view; the summon view is built lazily on
 * the first summon unit passed to Apply. BuildView runs each key through Simulate, which follows
 * attribute config bindings recursively. Each binding becomes either a pooled sum step backed by a
 * TeamAttrSum or a raw per-value step, and any binding it cannot resolve marks the view Invalid.
 * Apply first checks that the unit has the same attributes present and absent as the reference. It
 * then runs the steps and returns false whenever it cannot use the plan, so the caller falls back.
 */
using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 队伍属性聚合的预处理绑定：按参考单位模拟出每个队伍属性键的绑定方案，成员刷新时只套用方案。
    /// 方案不符合单位实际属性时返回 false，由调用方回退原路径。
    /// </summary>
    public sealed class TeamAttrBinder
    {
        /// <summary>
        /// Step kinds: KindSum writes a pooled TeamAttrSum value; in ApplyRaw, KindPlus goes
        /// through RefreshPlusValue and any other raw kind through RefreshExtValue.
        /// </summary>
        private const int KindSum = 1;
        private const int KindPlus = 2;
        private const int KindExtRaw = 3;

        /// <summary>模拟绑定时的最大递归深度。</summary>
        private const int MaxDepth = 8;

        /// <summary>总开关。</summary>
        public static bool Enabled = true;

        /// <summary>
        /// Counters are only incremented in this class: units applied by plan, units sent to
        /// fallback, views built invalid, and individual steps applied.
        /// </summary>
        public static int StatPlanUnits;
        public static int StatFallbackUnits;
        public static int StatInvalidViews;
        public static int StatSteps;

        /// <summary>
        /// One planned write to the unit attribute named Bind. Sum steps read Sum with IsRatio and
        /// IsPlusValue, raw steps read Value with IsPlusValue, and a nonzero Gate limits the step
        /// to units matching that rule.
        /// </summary>
        private sealed class Step
        {
            public int Kind;                 // KindSum / KindPlus / KindExtRaw

            /// <summary>目标属性键。</summary>
            public string Bind;

            /// <summary>规则门控，0 表示不限。</summary>
            public int Gate;
            public bool IsRatio;
            public bool IsPlusValue;

            public PropertyValue Value;

            public TeamAttrSum Sum;
        }

        /// <summary>单个队伍的绑定方案（队伍共享，只读；应用路径不改写方案）。</summary>
        private sealed class View
        {
            /// <summary>
            /// SumSteps holds one step per distinct bind, mode and gate. RawSteps keeps emission
            /// order, which follows m_Keys order, and ApplyWithNewKeys relies on that order to
            /// match steps to values.
            /// </summary>
            public readonly List<Step> SumSteps = new List<Step>();
            public readonly List<Step> RawSteps = new List<Step>();

            /// <summary>
            /// Keys are bind plus "|R|", "|P|" or "|T|" plus the gate, for example "Atn|T|0". The
            /// view owns these sums and disposes them.
            /// </summary>
            public readonly Dictionary<string, TeamAttrSum> Sums = new Dictionary<string, TeamAttrSum>();

            /// <summary>
            /// Per bind, the IIDs of values already bound, so a value that reaches the same bind
            /// along two paths is counted only once.
            /// </summary>
            public readonly Dictionary<string, Dictionary<long, byte>> BoundByBind = new Dictionary<string, Dictionary<long, byte>>();
            public bool Invalid;

            public void Dispose()
            {
                foreach (var kv in Sums)
                {
                    kv.Value.Dispose();
                }
                Sums.Clear();
                SumSteps.Clear();
                RawSteps.Clear();
                BoundByBind.Clear();
            }
        }

        /// <summary>
        /// Parallel lists: index i holds the key and value of the i-th attribute across all groups,
        /// in enumeration order at Create time. m_Covered marks those values' IIDs.
        /// </summary>
        private readonly List<string> m_Keys = new List<string>();
        private readonly List<PropertyValue> m_Values = new List<PropertyValue>();
        private readonly Dictionary<long, byte> m_Covered = new Dictionary<long, byte>();
        /// <summary>
        /// Preconditions gathered while simulating: attribute names the reference unit had or
        /// lacked. Both views share these lists, and Apply rejects any unit that differs on any
        /// name.
        /// </summary>
        private readonly List<string> m_ExpectPresent = new List<string>();
        private readonly List<string> m_ExpectAbsent = new List<string>();
        private int m_GroupCount;
        private View m_Normal;
        private View m_Summon;
        private View m_Building;

        /// <summary>
        /// Build-time state that is set only inside BuildView and cleared at its end: the reference
        /// unit's attributes, the value being simulated and the active gate.
        /// </summary>
        private Dictionary<string, BaseAttr> m_RefAttrs;

        private PropertyValue m_Current;
        private int m_Gate;

        /// <summary>
        /// Snapshots the groups as they are now; later additions or removals are detected in Apply
        /// by comparing counts. The reference unit is planned as a non-summon unit.
        /// </summary>
        public static TeamAttrBinder Create(AttrGroups groups, UnitData reference)
        {
            var binder = new TeamAttrBinder();
            foreach (var kv in groups.Groups)
            {
                foreach (var kv2 in kv.Value.Attrs)
                {
                    binder.m_Keys.Add(kv2.Key);
                    binder.m_Values.Add(kv2.Value);
                    binder.m_Covered[kv2.Value.IID] = 1;
                }
            }
            binder.m_GroupCount = groups.Groups.Count;
            binder.m_Normal = binder.BuildView(reference, false);
            return binder;
        }

        /// <summary>
        /// Disposing the views detaches their sums from the team values, so no change callbacks
        /// reach them afterwards.
        /// </summary>
        public void Dispose()
        {
            m_Normal?.Dispose();
            m_Normal = null;
            m_Summon?.Dispose();
            m_Summon = null;
            m_Keys.Clear();
            m_Values.Clear();
            m_Covered.Clear();
            m_ExpectPresent.Clear();
            m_ExpectAbsent.Clear();
        }

        /// <summary>
        /// 对单位刷新队伍属性。方案不符合单位实际属性时返回 false，调用方回退原路径。
        /// </summary>
        public bool Apply(UnitData unit)
        {
            var unitAttr = unit.UnitAttr;
            var attrs = ((Charater)unitAttr).Attrs;
            bool isSummon = unit.IsSummon;
            // The summon view is planned from the first summon unit seen, and the names it checks
            // join the same shared expect lists.
            var view = isSummon ? (m_Summon ?? (m_Summon = BuildView(unit, true))) : m_Normal;
            if (view.Invalid)
            {
                StatFallbackUnits++;
                return false;
            }
            // A name present on the reference must exist here, and a name absent there must be
            // absent here. Otherwise the planned binds could target the wrong attribute or a
            // missing one.
            for (int i = 0; i < m_ExpectPresent.Count; i++)
            {
                if (!attrs.ContainsKey(m_ExpectPresent[i]))
                {
                    StatFallbackUnits++;
                    return false;
                }
            }
            for (int i = 0; i < m_ExpectAbsent.Count; i++)
            {
                if (attrs.ContainsKey(m_ExpectAbsent[i]))
                {
                    StatFallbackUnits++;
                    return false;
                }
            }
            var sumSteps = view.SumSteps;
            for (int i = 0; i < sumSteps.Count; i++)
            {
                var step = sumSteps[i];
                // Gated steps are skipped for units that do not match the gate rule.
                if (step.Gate != 0 && !unitAttr.IsMatchRule(step.Gate))
                {
                    continue;
                }
                // The indexer cannot miss here, because every bind went through Present and the
                // checks above confirmed it on this unit.
                var baseAttr = attrs[step.Bind];
                if (step.IsRatio)
                {
                    // The pooled Value is passed rather than a number; its total keeps tracking
                    // its sources through change listeners.
                    baseAttr.RefreshRatioValue(step.Sum.Value);
                }
                else
                {
                    baseAttr.RefreshExtValue(step.Sum.Value, step.IsPlusValue);
                }
                StatSteps++;
            }
            var teamGroups = unit.TeamData.Groups;
            // The raw steps are applied in bulk only when the group count and value count equal
            // those captured in Create and every value is covered. Otherwise the team has values
            // the plan did not see.
            if (teamGroups.Groups.Count == m_GroupCount && CountAttrs(teamGroups) == m_Values.Count && CountCovered(teamGroups) == m_Values.Count)
            {
                var rawSteps = view.RawSteps;
                for (int i = 0; i < rawSteps.Count; i++)
                {
                    ApplyRaw(unitAttr, attrs, rawSteps[i]);
                }
            }
            else
            {
                ApplyWithNewKeys(unitAttr, attrs, teamGroups, view, isSummon);
            }
            StatPlanUnits++;
            return true;
        }

        /// <summary>
        /// Applies one raw step with the same gate rule as sum steps, passing the single source
        /// value itself.
        /// </summary>
        private void ApplyRaw(CharacterAttr unitAttr, Dictionary<string, BaseAttr> attrs, Step step)
        {
            if (step.Gate != 0 && !unitAttr.IsMatchRule(step.Gate))
            {
                return;
            }
            var baseAttr = attrs[step.Bind];
            if (step.Kind == KindPlus)
            {
                baseAttr.RefreshPlusValue(step.Value);
            }
            else
            {
                baseAttr.RefreshExtValue(step.Value, step.IsPlusValue);
            }
            StatSteps++;
        }

        /// <summary>队伍出现方案外的新键时：已覆盖的值按方案刷新，新键走原刷新路径。</summary>
        private void ApplyWithNewKeys(CharacterAttr unitAttr, Dictionary<string, BaseAttr> attrs, AttrGroups groups, View view, bool isSummon)
        {
            var rawSteps = view.RawSteps;
            int index = 0;
            foreach (var kv in groups.Groups)
            {
                foreach (var kv2 in kv.Value.Attrs)
                {
                    var pv = kv2.Value;
                    if (m_Covered.ContainsKey(pv.IID))
                    {
                        // Steps for one value sit next to each other at the cursor. A value with
                        // no raw step, such as a sum-only value, leaves the cursor unchanged. For
                        // example, steps [v1, v1, v3] walked against v1, v2, v3 apply two steps at
                        // v1, none at v2 and one at v3.
                        while (index < rawSteps.Count && ReferenceEquals(rawSteps[index].Value, pv))
                        {
                            ApplyRaw(unitAttr, attrs, rawSteps[index]);
                            ++index;
                        }
                        continue;
                    }
                    // Values missing from the snapshot go through the unit's normal Refresh; for
                    // summons, keys rejected by FilterSummonKey are skipped.
                    if (!isSummon || !UnitData.FilterSummonKey(kv2.Key))
                    {
                        unitAttr.Refresh(kv2.Key, pv);
                    }
                }
            }
            // Raw steps whose values were not reached in the walk are still applied, while the
            // team still holds their values.
            for (; index < rawSteps.Count; ++index)
            {
                if (HasValue(groups, rawSteps[index].Value))
                {
                    ApplyRaw(unitAttr, attrs, rawSteps[index]);
                }
            }
        }

        /// <summary>
        /// Scans every group linearly, so each call costs time proportional to the team's attribute
        /// count.
        /// </summary>
        private static bool HasValue(AttrGroups groups, PropertyValue value)
        {
            foreach (var kv in groups.Groups)
            {
                if (kv.Value.Attrs.ContainsValue(value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>对方案未覆盖的队伍属性走原刷新路径。</summary>
        public void ApplyUncovered(UnitData unit)
        {
            var unitAttr = unit.UnitAttr;
            var teamData = unit.TeamData;
            var groups = teamData?.Groups;
            if (unitAttr == null || groups?.Groups == null)
            {
                return;
            }
            bool isSummon = unit.IsSummon;
            foreach (var kv in groups.Groups)
            {
                foreach (var kv2 in kv.Value.Attrs)
                {
                    if (m_Covered.ContainsKey(kv2.Value.IID))
                    {
                        continue;
                    }
                    if (isSummon && UnitData.FilterSummonKey(kv2.Key))
                    {
                        continue;
                    }
                    unitAttr.Refresh(kv2.Key, kv2.Value);
                }
            }
        }

        /// <summary>
        /// Together with the group count and CountCovered, this shows the team still holds exactly
        /// as many values as the snapshot, all of them covered.
        /// </summary>
        private int CountAttrs(AttrGroups groups)
        {
            int count = 0;
            foreach (var kv in groups.Groups)
            {
                count += kv.Value.Attrs.Count;
            }
            return count;
        }

        private int CountCovered(AttrGroups groups)
        {
            int count = 0;
            foreach (var kv in groups.Groups)
            {
                foreach (var kv2 in kv.Value.Attrs)
                {
                    if (m_Covered.ContainsKey(kv2.Value.IID))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        #region 方案构建

        /// <summary>
        /// Simulates each snapshot key with its value as m_Current and stops at the first
        /// invalidation; summon views skip filtered keys. The Sums are refreshed once at the end,
        /// so their Value holds the current total before Apply reads it. An invalid view is
        /// disposed and keeps only its Invalid flag.
        /// </summary>
        private View BuildView(UnitData reference, bool summon)
        {
            var view = new View();
            m_Building = view;
            m_RefAttrs = ((Charater)reference.UnitAttr).Attrs;
            for (int i = 0; i < m_Keys.Count && !view.Invalid; i++)
            {
                string key = m_Keys[i];
                if (summon && UnitData.FilterSummonKey(key))
                {
                    continue;
                }
                m_Current = m_Values[i];
                m_Gate = 0;
                Simulate(key, 0);
            }
            m_Current = null;
            m_Gate = 0;
            m_RefAttrs = null;
            m_Building = null;
            if (view.Invalid)
            {
                StatInvalidViews++;
                view.Dispose();
                view.Invalid = true;
                return view;
            }
            foreach (var kv in view.Sums)
            {
                kv.Value.Refresh();
            }
            return view;
        }

        private void Invalidate()
        {
            m_Building.Invalid = true;
        }

        /// <summary>参考单位是否有该属性，并记录为方案的前提条件。</summary>
        private bool Present(string name)
        {
            if (m_ExpectPresent.Contains(name))
            {
                return true;
            }
            if (m_ExpectAbsent.Contains(name))
            {
                return false;
            }
            bool present = m_RefAttrs.ContainsKey(name);
            if (present)
            {
                m_ExpectPresent.Add(name);
            }
            else
            {
                m_ExpectAbsent.Add(name);
            }
            return present;
        }

        /// <summary>
        /// 模拟当前值 m_Current 在属性 attrName 上的绑定，生成方案步骤；无法确定时使方案失效。
        /// </summary>
        private void Simulate(string attrName, int depth)
        {
            if (m_Building.Invalid)
            {
                return;
            }
            // The depth limit stops cyclic or runaway bind chains; past MaxDepth the whole plan is
            // abandoned.
            if (depth > MaxDepth)
            {
                Invalidate();
                return;
            }
            var cfg = AttrConfigCategory.Instance.GetConfig(attrName);
            if (cfg != null)
            {
                string bind = cfg.BindAttr;
                if (bind == null)
                {
                    Invalidate();
                    return;
                }
                // When the config's bind target exists on the reference unit, the value goes
                // straight to it.
                if (Present(bind))
                {
                    EmitValue(attrName, bind);
                    return;
                }
                // When the bind target is absent, known percent keys are split onto their
                // component binds. For example, G_AtkPercent becomes Atn with G_AtnPercent and Int
                // with G_IntPercent, and each component must be present.
                switch (cfg.Key)
                {
                    case "G_AtkPercent":
                    case "ExtG_AtkPercent":
                        EmitIndexed("Atn", "G_AtnPercent");
                        EmitIndexed("Int", "G_IntPercent");
                        return;
                    case "G_AtnPercent":
                    case "ExtG_AtnPercent":
                        EmitIndexed("Atn", "G_AtnPercent");
                        return;
                    case "G_IntPercent":
                    case "ExtG_IntPercent":
                        EmitIndexed("Int", "G_IntPercent");
                        return;
                    case "G_DefendPercent":
                    case "ExtG_DefendPercent":
                        EmitIndexed("Def", "G_DefPercent");
                        EmitIndexed("Res", "G_ResPercent");
                        return;
                    case "G_DefPercent":
                    case "ExtG_DefPercent":
                        EmitIndexed("Def", "G_DefPercent");
                        return;
                    case "G_ResPercent":
                    case "ExtG_ResPercent":
                        EmitIndexed("Res", "G_ResPercent");
                        return;
                    case "AtnPercentPlus":
                        EmitIndexed("Atn", cfg.Key);
                        return;
                    case "IntPercentPlus":
                        EmitIndexed("Int", cfg.Key);
                        return;
                    case "DefPercentPlus":
                        EmitIndexed("Def", cfg.Key);
                        return;
                    case "ResPercentPlus":
                        EmitIndexed("Res", cfg.Key);
                        return;
                }
                // Compound binds are expanded into their two components, each simulated one level
                // deeper.
                switch (bind)
                {
                    case "Atk":
                        Simulate("Atn", depth + 1);
                        Simulate("Int", depth + 1);
                        return;
                    case "AtkPercent":
                        Simulate("AtnPercent", depth + 1);
                        Simulate("IntPercent", depth + 1);
                        return;
                    case "Defend":
                        Simulate("Def", depth + 1);
                        Simulate("Res", depth + 1);
                        return;
                    case "DefendPercent":
                        Simulate("DefPercent", depth + 1);
                        Simulate("ResPercent", depth + 1);
                        return;
                    case "AtkPercentPlus":
                        Simulate("AtnPercentPlus", depth + 1);
                        Simulate("IntPercentPlus", depth + 1);
                        return;
                    case "DefendPercentPlus":
                        Simulate("DefPercentPlus", depth + 1);
                        Simulate("ResPercentPlus", depth + 1);
                        return;
                    case "AtkPercentDec":
                    case "DefendDec":
                        // AtkPercentDec and DefendDec are followed only for config ids of 15001 or
                        // more; lower ids add no step and do not invalidate the plan.
                        if (cfg.Id >= 15001)
                        {
                            Simulate(bind, depth + 1);
                        }
                        return;
                    default:
                        Invalidate();
                        return;
                }
            }
            var extCfg = ExtAttrConfigCategory.Instance.GetConfig(attrName);
            if (extCfg != null)
            {
                // Ext attributes carry a gate. Nesting a second gate invalidates the plan, because
                // a step holds only one gate.
                if (m_Gate != 0)
                {
                    Invalidate();
                    return;
                }
                var key = AttrConfigCategory.Instance.Get(extCfg.KeyStr);
                if (key == null)
                {
                    Invalidate();
                    return;
                }
                // The sub key stays in m_Gate while the base attribute is simulated, so every step
                // emitted below is gated; it is reset afterwards.
                m_Gate = extCfg.SubKey;
                Simulate(key.Key, depth + 1);
                m_Gate = 0;
                return;
            }
            Invalidate();
        }

        /// <summary>
        /// Used for fixed splits only. A missing component bind invalidates the whole plan rather
        /// than leaving part of the value unapplied.
        /// </summary>
        private void EmitIndexed(string bind, string attrName)
        {
            if (!Present(bind))
            {
                Invalidate();
                return;
            }
            EmitValue(attrName, bind);
        }

        /// <summary>
        /// Picks the step form. G_ and ExtG_ names pool as ratio sums, plus configs become KindPlus
        /// raw steps, and AtkSpeed stays a per-value raw ext step. Everything else pools as an ext
        /// sum. isValue is true when the source and bind configs agree on IsValue.
        /// </summary>
        private void EmitValue(string attrName, string bind)
        {
            var cfg = AttrConfigCategory.Instance.GetConfig(attrName);
            var bindCfg = AttrConfigCategory.Instance.GetConfig(bind);
            if (cfg == null || bindCfg == null)
            {
                return;
            }
            if (attrName.StartsWith("G_", StringComparison.Ordinal) || attrName.StartsWith("ExtG_", StringComparison.Ordinal))
            {
                EmitSum(bind, true, false);
            }
            else if (cfg.IsPlus)
            {
                EmitRaw(KindPlus, bind, false);
            }
            else
            {
                bool isValue = bindCfg.IsValue == cfg.IsValue;
                if (bind == "AtkSpeed")
                {
                    EmitRaw(KindExtRaw, bind, isValue);
                }
                else
                {
                    EmitSum(bind, false, isValue);
                }
            }
        }

        /// <summary>
        /// Returns false when m_Current is already bound to this bind in the view being built, so
        /// duplicate paths neither double a sum nor repeat a raw step.
        /// </summary>
        private bool MarkBound(string bind)
        {
            if (!m_Building.BoundByBind.TryGetValue(bind, out var ids))
            {
                ids = new Dictionary<long, byte>();
                m_Building.BoundByBind.Add(bind, ids);
            }
            if (ids.ContainsKey(m_Current.IID))
            {
                return false;
            }
            ids[m_Current.IID] = 1;
            return true;
        }

        /// <summary>
        /// Values with the same bind, mode and gate share one TeamAttrSum and one step, so a single
        /// write applies their total.
        /// </summary>
        private void EmitSum(string bind, bool isRatio, bool isPlusValue)
        {
            if (!MarkBound(bind))
            {
                return;
            }
            var view = m_Building;
            string key = bind + (isRatio ? "|R|" : (isPlusValue ? "|P|" : "|T|")) + m_Gate;
            if (!view.Sums.TryGetValue(key, out var sum))
            {
                sum = TeamAttrSum.Create();
                view.Sums.Add(key, sum);
                var step = new Step();
                step.Kind = KindSum;
                step.Bind = bind;
                step.Gate = m_Gate;
                step.IsRatio = isRatio;
                step.IsPlusValue = isPlusValue;
                step.Sum = sum;
                view.SumSteps.Add(step);
            }
            sum.Add(m_Current);
        }

        /// <summary>
        /// Raw steps keep a reference to m_Current and are appended in simulation order, which
        /// ApplyWithNewKeys uses to line them up with the team's values.
        /// </summary>
        private void EmitRaw(int kind, string bind, bool isPlusValue)
        {
            if (!MarkBound(bind))
            {
                return;
            }
            var step = new Step();
            step.Kind = kind;
            step.Bind = bind;
            step.Gate = m_Gate;
            step.IsPlusValue = isPlusValue;
            step.Value = m_Current;
            m_Building.RawSteps.Add(step);
        }

        #endregion
    }
}
