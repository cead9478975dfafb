// Stands in for the battle engine's attributes: a unit's attribute values with the team values
// bound to them where AttrConfig / ExtAttrConfig say.
// Only what the battle code calls.
using ETModel;

namespace ETHotfix
{
	public class AttrGroup
	{
		public Dictionary<string, PropertyValue> Attrs { get; } = new Dictionary<string, PropertyValue>();
	}

	/// <summary>
	/// A team's attribute values, in groups.
	/// </summary>
	public class AttrGroups
	{
		public Dictionary<int, AttrGroup> Groups { get; } = new Dictionary<int, AttrGroup>();
	}

	/// <summary>
	/// One attribute of a unit: (base + extras + pluses) × (1 + ratios), each source a bound
	/// team value counted once.
	/// </summary>
	public class BaseAttr
	{
		private readonly Dictionary<long, PropertyValue> m_Ratios = new Dictionary<long, PropertyValue>();
		private readonly Dictionary<long, PropertyValue> m_Exts = new Dictionary<long, PropertyValue>();

		public Fix64 Base;

		public Fix64 Value
		{
			get
			{
				Fix64 ext = Fix64.zero, ratio = Fix64.zero;
				foreach (var pv in m_Exts.Values)
				{
					ext += pv.Value;
				}
				foreach (var pv in m_Ratios.Values)
				{
					ratio += pv.Value;
				}
				return (Base + ext) * (Fix64.one + ratio);
			}
		}

		public void RefreshRatioValue(PropertyValue pv) => m_Ratios[pv.IID] = pv;

		public void RefreshExtValue(PropertyValue pv, bool isPlusValue) => m_Exts[pv.IID] = pv;

		public void RefreshPlusValue(PropertyValue pv) => m_Exts[pv.IID] = pv;
	}

	public class Charater
	{
		public Dictionary<string, BaseAttr> Attrs { get; } = new Dictionary<string, BaseAttr>();
	}

	/// <summary>
	/// A unit's attributes, from its config's Attrs; Refresh binds a team value key by key.
	/// </summary>
	public class CharacterAttr : Charater
	{
		private readonly UnitData m_Unit;

		public CharacterAttr(UnitData unit, DData attrs)
		{
			m_Unit = unit;
			foreach (var kv in attrs)
			{
				Attrs[kv.Key] = new BaseAttr { Base = Fix64.New(Convert.ToDouble(kv.Value)) };
			}
		}

		public Fix64 Get(UnitAttrType type) => Attrs.TryGetValue(type.ToString(), out var attr) ? attr.Value : Fix64.zero;

		/// <summary>
		/// A rule is a unit job.
		/// </summary>
		public bool IsMatchRule(int ruleId) => ruleId == m_Unit.UnitJob;

		/// <summary>
		/// Binds the team value of key where AttrConfig says: G_ keys as ratios, IsPlus keys as
		/// pluses, others as extras; a composite bind (Atk, Defend) on each of its parts; an Ext
		/// key through its rule.
		/// </summary>
		public void Refresh(string key, PropertyValue pv)
		{
			var cfg = AttrConfigCategory.Instance.GetConfig(key);
			if (cfg == null)
			{
				var ext = ExtAttrConfigCategory.Instance.GetConfig(key);
				if (ext != null && IsMatchRule(ext.SubKey) && AttrConfigCategory.Instance.Get(ext.KeyStr) != null)
				{
					Refresh(ext.KeyStr, pv);
				}
				return;
			}
			string[] binds = cfg.BindAttr switch
			{
				"Atk" => new[] { "Atn", "Int" },
				"Defend" => new[] { "Def", "Res" },
				_ => new[] { cfg.BindAttr },
			};
			foreach (string bind in binds)
			{
				if (!Attrs.TryGetValue(bind, out var attr))
				{
					continue;
				}
				if (key.StartsWith("G_", StringComparison.Ordinal) || key.StartsWith("ExtG_", StringComparison.Ordinal))
				{
					attr.RefreshRatioValue(pv);
				}
				else if (cfg.IsPlus)
				{
					attr.RefreshPlusValue(pv);
				}
				else
				{
					attr.RefreshExtValue(pv, AttrConfigCategory.Instance.GetConfig(bind)?.IsValue == cfg.IsValue);
				}
			}
		}
	}
}
