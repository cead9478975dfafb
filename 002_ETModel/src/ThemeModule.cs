namespace ETModel
{
	/// <summary>
	/// Shared records of the theme runs, kept in the Redis hash Name: field = record Index, value =
	/// the record's JSON.
	/// </summary>
	public abstract class ThemeModule
	{
		public abstract string Name { get; }

		public RedisDB Redis => ETModel.Redis.USER;

		/// <summary>
		/// Adds a record under key, marked for saving; one already under key is replaced.
		/// </summary>
		public abstract ThemeModuleData New(string key, DData data);

		public abstract void SetDirty(ThemeModuleData data);

		/// <summary>
		/// The record under key, null when none.
		/// </summary>
		public abstract ThemeModuleData Get(string key);

		/// <summary>
		/// Writes the dirty records; with verify false every record is written.
		/// </summary>
		public abstract ETTask SaveAsync(bool verify = true);

		/// <summary>
		/// Reads every record of the hash Name.
		/// </summary>
		public abstract ETTask LoadAsync();
	}

	public abstract class ZoneThemeModule<T> : ThemeModule where T : ThemeModuleData
	{
		public Dictionary<string, T> Datas { get; } = new Dictionary<string, T>();

		/// <summary>
		/// A set, so a record changed many times is written once.
		/// </summary>
		public HashSet<T> Dirties { get; } = new HashSet<T>();

		/// <summary>
		/// The records of the runs now open, by theme id (ThemeModuleSystem.Start and Stop).
		/// </summary>
		public Dictionary<int, T> Workings { get; } = new Dictionary<int, T>();

		protected abstract T Create(string key, DData data, bool markAsDirty);

		public T GetWorking(int themeId) => Workings.TryGetValue(themeId, out T data) ? data : null;

		/// <summary>
		/// The record of one theme run, or null.
		/// </summary>
		public T GetValue(int themeId, long start)
		{
			return Datas.TryGetValue(ThemeModuleData.GetIndex(themeId, start), out T data) ? data : null;
		}

		public override ThemeModuleData New(string key, DData data)
		{
			return Add(Create(key, data, true));
		}

		public override void SetDirty(ThemeModuleData data)
		{
			Dirties.Add((T)data);
		}

		public override ThemeModuleData Get(string key) => Datas.TryGetValue(key, out T data) ? data : null;

		public override async ETTask LoadAsync()
		{
			foreach (var kv in await Redis.GetHashAllAsync(Name))
			{
				Add(Create(kv.Key, DData.RestoreJson(kv.Value), false));
			}
		}

		private T Add(T data)
		{
			Datas[data.Index] = data;
			data.Attach(this);
			return data;
		}

		public override async ETTask SaveAsync(bool verify = true)
		{
			if (!verify)
			{
				foreach (T data in Datas.Values)
				{
					SetDirty(data);
				}
			}
			if (Dirties.Count == 0)
			{
				return;
			}
			var dirty = new List<T>(Dirties);
			Dirties.Clear();
			var values = dirty.ToDictionary(d => d.Index, d => d.Export().ToRedis());
			try
			{
				await Redis.SafeSetMultiHashAsync(Name, values);
			}
			catch
			{
				Dirties.UnionWith(dirty);
				throw;
			}
		}
	}

	/// <summary>
	/// One record of a theme module. Index is "themeId:start", e.g. "263:1700000000". Set* and
	/// SetDirty mark the record through its module's SetDirty.
	/// </summary>
	public abstract class ThemeModuleData
	{
		private readonly DData data;
		private ThemeModule module;
		private bool dirty;

		public string Index { get; }

		public int ThemeId { get; }

		public long StartTime { get; }

		/// <summary>
		/// The number of stored keys.
		/// </summary>
		public int Count => data.Count;

		protected ThemeModuleData(string index, DData data, bool markAsDirty = false)
		{
			Index = index;
			this.data = data ?? new DData();
			dirty = markAsDirty;
			string[] parts = index.Split(':');
			if (parts.Length == 2 && int.TryParse(parts[0], out int themeId) && long.TryParse(parts[1], out long start))
			{
				ThemeId = themeId;
				StartTime = start;
			}
		}

		public static string GetIndex(int themeId, long start) => themeId + ":" + start;

		/// <summary>
		/// Binds the record to its module; a record made dirty before that is marked now.
		/// </summary>
		internal void Attach(ThemeModule owner)
		{
			module = owner;
			if (dirty)
			{
				dirty = false;
				module.SetDirty(this);
			}
		}

		public void SetDirty()
		{
			if (module == null)
			{
				dirty = true;
				return;
			}
			module.SetDirty(this);
		}

		public string GetString(string key) => data.QueryString(key);

		public void SetString(string key, string value) => Set(key, value);

		public int GetInt(string key) => data.QueryInt(key);

		public long GetLong(string key) => data.QueryLong(key);

		public void SetLong(string key, long value) => Set(key, value);

		/// <summary>
		/// Writes only when the stored value differs.
		/// </summary>
		public void CompareSetInt(string key, int value)
		{
			if (GetInt(key) != value)
			{
				Set(key, value);
			}
		}

		public void CompareSetLong(string key, long value)
		{
			if (GetLong(key) != value)
			{
				Set(key, value);
			}
		}

		public List<string> GetStringList(string key) => data.QueryStringList(key);

		public DData GetData(string key) => data.QueryData(key);

		public void SetData(string key, DData value) => Set(key, value);

		public void Set(string key, object value)
		{
			data.Set(key, value);
			SetDirty();
		}

		/// <summary>
		/// A copy of the stored keys.
		/// </summary>
		public DData Export() => new DData(data);
	}
}
