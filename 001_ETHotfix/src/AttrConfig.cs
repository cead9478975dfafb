/*
 * Two config tables looked up by Key. When loading ends, each category indexes its rows by Key and
 * publishes itself as the static Instance, so lookups go through Instance.GetConfig, and an
 * unknown key gives null.
 */
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// An attribute key: BindAttr is the unit attribute it binds to.
	/// </summary>
	public class AttrConfig : IConfig
	{
		public string Key => QueryString("Key");
		public string BindAttr => QueryString("BindAttr");
		public bool IsPlus => QueryBoolean("IsPlus");
		public bool IsValue => QueryBoolean("IsValue");
	}

	[Config(-1)]
	public class AttrConfigCategory : ACategory<AttrConfig>
	{
		public static AttrConfigCategory Instance;
		private Dictionary<string, AttrConfig> m_ByKey;
		public override Type ConfigType => typeof(AttrConfig);
		public override string ConfigFile => "AttrConfig";

		public override void EndInit()
		{
			// ToDictionary throws when two rows share a Key, so keys must be unique; Instance is
			// set only after the index is built.
			m_ByKey = Values.ToDictionary(c => c.Key);
			Instance = this;
		}

		/// <summary>
		/// A null key throws from TryGetValue instead of giving null.
		/// </summary>
		public AttrConfig GetConfig(string key) => m_ByKey.TryGetValue(key, out var cfg) ? cfg : null;

		public AttrConfig Get(string key) => GetConfig(key);
	}

	/// <summary>
	/// A gated key: KeyStr binds as its AttrConfig key on units matching rule SubKey.
	/// </summary>
	public class ExtAttrConfig : IConfig
	{
		public string Key => QueryString("Key");
		public string KeyStr => QueryString("KeyStr");
		public int SubKey => QueryInt("SubKey");
	}

	[Config(-1)]
	public class ExtAttrConfigCategory : ACategory<ExtAttrConfig>
	{
		public static ExtAttrConfigCategory Instance;
		private Dictionary<string, ExtAttrConfig> m_ByKey;
		public override Type ConfigType => typeof(ExtAttrConfig);
		public override string ConfigFile => "ExtAttrConfig";

		public override void EndInit()
		{
			// As in AttrConfigCategory, a duplicate Key fails the load.
			m_ByKey = Values.ToDictionary(c => c.Key);
			Instance = this;
		}

		public ExtAttrConfig GetConfig(string key) => m_ByKey.TryGetValue(key, out var cfg) ? cfg : null;
	}
}
