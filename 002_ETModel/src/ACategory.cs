using System.Reflection;

namespace ETModel
{
	/// <summary>
	/// Marks a config table; the mask is the AppType bits of the roles that load it.
	/// </summary>
	public class ConfigAttribute : BaseAttribute
	{
		public AppType Type { get; }

		public ConfigAttribute(int mask)
		{
			Type = (AppType)mask;
		}
	}

	public class BonusInfo
	{
		public int ClassId;
		public int Amount;

		/// <summary>
		/// A mail attachment {id, num}.
		/// </summary>
		public static DData Export(int id, int num) => new DData("id", id, "num", num);

		/// <summary>
		/// The attachments of id, num, id, num, ... pairs.
		/// </summary>
		public static DData[] Export(int[] idNumPairs) => idNumPairs.Chunk(2).Select(p => Export(p[0], p[1])).ToArray();
	}

	/// <summary>
	/// One row of a config table, read by column name.
	/// </summary>
	public abstract class IConfig
	{
		protected bool m_HasBonus;
		protected bool m_Initialized;
		private DData row = new DData();
		private List<BonusInfo> bonusInfos;

		public int Id => row.QueryInt("Id");

		internal void SetRow(DData data)
		{
			row = data;
		}

		/// <summary>
		/// Runs once per row; with bonus columns it builds the list of BonusId1/BonusNum1,
		/// BonusId2/BonusNum2, ... pairs.
		/// </summary>
		public virtual bool Initialize()
		{
			m_Initialized = true;
			if (m_HasBonus)
			{
				bonusInfos = new List<BonusInfo>();
				for (int i = 1; row.ContainsKey("BonusId" + i); i++)
				{
					int classId = row.QueryInt("BonusId" + i);
					if (classId > 0)
					{
						bonusInfos.Add(new BonusInfo { ClassId = classId, Amount = row.QueryInt("BonusNum" + i) });
					}
				}
			}
			return true;
		}

		public List<BonusInfo> GetBonusInfos()
		{
			Initialize();
			return bonusInfos;
		}

		public int QueryInt(string column) => row.QueryInt(column);

		public long QueryLong(string column) => row.QueryLong(column);

		public bool QueryBoolean(string column) => row.QueryBoolean(column);

		public string QueryString(string column) => row.QueryString(column);

		public double QueryDouble(string column) => row.QueryDouble(column);

		public DData QueryData(string column) => row.QueryData(column);

		public List<DData> QueryDataList(string column) => row.QueryDataList(column);

		/// <summary>
		/// A column of ints: a JSON array, or text such as "1|2|3"; null when blank.
		/// </summary>
		public int[] QueryIntArrayS(string column)
		{
			if (row[column] is string text)
			{
				return string.IsNullOrWhiteSpace(text) ? null : text.Split('|', ',').Select(int.Parse).ToArray();
			}
			return row.QueryIntArray(column);
		}

		public long[] QueryLongArrayS(string column)
		{
			if (row[column] is string text)
			{
				return string.IsNullOrWhiteSpace(text) ? null : text.Split('|', ',').Select(long.Parse).ToArray();
			}
			return row.QueryLongList(column)?.ToArray();
		}

		public Fix64 QueryFix64(string column) => row.QueryFix64(column);

		/// <summary>
		/// A column of decimals: a JSON array, or text such as "0.1|0.2"; null when blank.
		/// </summary>
		public Fix64[] QueryFix64ArrayS(string column)
		{
			if (row[column] is string text)
			{
				return string.IsNullOrWhiteSpace(text) ? null : text.Split('|', ',').Select(v => (Fix64)double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
			}
			return row.QueryList<double>(column)?.Select(v => (Fix64)v).ToArray();
		}

		/// <summary>
		/// The row as loaded.
		/// </summary>
		public DData GetReadOnlyData() => row;
	}

	/// <summary>
	/// A config table: the rows of Config/{ConfigFile}.json by Id.
	/// </summary>
	public abstract class ACategory
	{
		public abstract Type ConfigType { get; }

		public abstract string ConfigFile { get; }

		private static readonly Dictionary<string, ACategory> byName = new Dictionary<string, ACategory>();

		internal abstract void Load(string directory);

		/// <summary>
		/// The loaded table of that file name, e.g. "RushConfig" for Theme/RushConfig; null when none.
		/// </summary>
		public static ACategory GetCategory(string name)
		{
			return name != null && byName.TryGetValue(name, out ACategory category) ? category : null;
		}

		public virtual void EndInit()
		{
		}

		/// <summary>
		/// Loads every [Config] table whose mask includes one of the running roles and calls its
		/// EndInit. A table without a file is empty.
		/// </summary>
		public static void LoadAll()
		{
			foreach (Type type in Game.EventSystem.GetTypes(typeof(ConfigAttribute)))
			{
				if (!type.GetCustomAttribute<ConfigAttribute>().Type.Is(App.AppType))
				{
					continue;
				}
				var category = (ACategory)Activator.CreateInstance(type);
				category.Load(App.ConfigDir);
				category.EndInit();
				byName[Path.GetFileName(category.ConfigFile)] = category;
			}
		}
	}

	public abstract class ACategory<T> : ACategory where T : IConfig
	{
		protected Dictionary<int, T> dict = new Dictionary<int, T>();

		public IEnumerable<T> Values => dict.Values;

		public T Get(int id) => dict.TryGetValue(id, out T config) ? config : null;

		public bool Contains(int id) => dict.ContainsKey(id);

		internal override void Load(string directory)
		{
			string path = Path.Combine(AppContext.BaseDirectory, directory, ConfigFile + ".json");
			if (File.Exists(path))
			{
				foreach (DData data in DData.RestoreJson("{\"rows\":" + File.ReadAllText(path) + "}").QueryDataList("rows", true))
				{
					var config = (T)Activator.CreateInstance(ConfigType);
					config.SetRow(data);
					dict.Add(config.Id, config);
				}
			}
			OnInitialized();
		}

		protected virtual void OnInitialized()
		{
		}
	}

	public static class DictionaryHelper
	{
		public static void Foreach<K, V>(this Dictionary<K, V> dict, Action<K, V> action)
		{
			foreach (var kv in dict)
			{
				action(kv.Key, kv.Value);
			}
		}

		/// <summary>
		/// Appends value to the list under key, starting the list when the key is new.
		/// </summary>
		public static void Add<K, V>(this Dictionary<K, List<V>> dict, K key, V value)
		{
			if (!dict.TryGetValue(key, out List<V> list))
			{
				dict[key] = list = new List<V>();
			}
			list.Add(value);
		}
	}
}
