// A plain section of fields (AGameplayObject) is also known by the name DObject.
global using DObject = ETModel.AGameplayObject;

namespace ETModel
{
	/// <summary>
	/// A persistent owner of data sections. Each section is the Redis hash GenerateKey(section).
	/// </summary>
	public abstract class DDomain
	{
		public string DomainKey { get; protected set; }

		public RedisDB Redis => ETModel.Redis.USER;

		public string GenerateKey(string dataKey) => RedisConst.GenerateKey(DomainKey, dataKey);
	}

	/// <summary>
	/// A domain loaded from Redis by Create and built by Import from its parts. Set* on a part marks
	/// the change; SaveAsync writes the changed fields and children back to their section hashes.
	/// </summary>
	public abstract class GameplayDomain : DDomain
	{
		private readonly string name;
		private readonly List<AGameplayObject> objects = new List<AGameplayObject>();
		private readonly List<AGameplayContainer> containers = new List<AGameplayContainer>();

		public int Id { get; private set; }

		protected abstract string[] DataKeys { get; }

		protected GameplayDomain(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Loads every section in DataKeys, e.g. ZoneCup 3 section "p1" from hash "ZoneCup:3:p1",
		/// and hands Import one DData keyed by section.
		/// </summary>
		public static async ETTask<T> Create<T>(int id) where T : GameplayDomain, new()
		{
			var domain = new T();
			domain.Id = id;
			await domain.LoadSectionsAsync(RedisConst.GenerateKey(domain.name, domain.KeyId(id).ToString()));
			return domain;
		}

		/// <summary>
		/// Loads the sections of the domain whose hashes are {domainKey}:{section}.
		/// </summary>
		protected async ETTask LoadSectionsAsync(string domainKey)
		{
			DomainKey = domainKey;
			var data = new DData();
			foreach (string section in DataKeys)
			{
				var values = new DData();
				foreach (var kv in await Redis.GetHashAllAsync(GenerateKey(section)))
				{
					values.Set(kv.Key, DData.RestoreJsonValue(kv.Value));
				}
				data.SetData(section, values);
			}
			Import(data);
		}

		/// <summary>
		/// The number in the domain key; a zone domain uses the id it was created with.
		/// </summary>
		protected virtual int KeyId(int id) => id;

		protected abstract void Import(DData data);

		protected T AddDObject<T>(T part) where T : AGameplayObject
		{
			objects.Add(part);
			return part;
		}

		protected T AddDContainer<T>(T part) where T : AGameplayContainer
		{
			containers.Add(part);
			return part;
		}

		/// <summary>
		/// A copy of every registered part by section.
		/// </summary>
		public virtual DData ExportToDbase()
		{
			var data = new DData();
			foreach (AGameplayObject part in objects)
			{
				data.SetData(part.DataKey, part.Export());
			}
			foreach (AGameplayContainer part in containers)
			{
				data.SetData(part.DataKey, part.Export());
			}
			return data;
		}

		/// <summary>
		/// Writes what changed since the last save. A failed write throws and leaves that part's
		/// changes marked for the next save.
		/// </summary>
		public async ETTask SaveAsync()
		{
			foreach (AGameplayObject part in objects.ToArray())
			{
				await part.SaveAsync();
			}
			foreach (AGameplayContainer part in containers.ToArray())
			{
				await part.SaveAsync();
			}
		}

		/// <summary>
		/// Releases the parts; changes not saved yet are dropped.
		/// </summary>
		public virtual void Dispose()
		{
			objects.Clear();
			containers.Clear();
		}
	}

	/// <summary>
	/// One domain per game server: keyed by App.DistId.
	/// </summary>
	public abstract class DistGameplayDomain : GameplayDomain
	{
		protected DistGameplayDomain(string name) : base(name)
		{
		}

		protected override int KeyId(int id) => App.DistId;
	}

	/// <summary>
	/// One domain per cross-server zone: keyed by the zone id.
	/// </summary>
	public abstract class ZoneGameplayDomain : GameplayDomain
	{
		protected ZoneGameplayDomain(string name) : base(name)
		{
		}
	}

	/// <summary>
	/// One section of plain fields. Set* marks the field for the next save.
	/// </summary>
	public abstract class AGameplayObject
	{
		private readonly DDomain domain;
		private readonly DData db;
		private readonly HashSet<string> dirties = new HashSet<string>();

		public abstract string DataKey { get; }

		/// <summary>
		/// db is the whole domain data; this part reads its own section.
		/// </summary>
		protected AGameplayObject(DDomain domain, DData db = null)
		{
			this.domain = domain;
			this.db = db?.QueryData(DataKey) ?? new DData();
		}

		protected static string KEY(int n) => SimpleString.GetString(n);

		public long GetLong(string key, long def = 0) => db.QueryLong(key, def);

		public void SetLong(string key, long value) => Set(key, value);

		public int GetInt(string key, int def = 0) => db.QueryInt(key, def);

		public void SetInt(string key, int value) => Set(key, value);

		public int[] GetIntArray(string key) => db.QueryIntArray(key);

		public string GetString(string key) => db.QueryString(key);

		public void SetString(string key, string value) => Set(key, value);

		public DData GetData(string key) => db.QueryData(key);

		public List<int> GetIntList(string key) => db.QueryIntList(key);

		/// <summary>
		/// Call again after changing the DData in place, so the change is saved.
		/// </summary>
		public void SetData(string key, DData value) => Set(key, value);

		public void Set(string key, object value)
		{
			db.Set(key, value);
			dirties.Add(key);
		}

		/// <summary>
		/// Removes every field; the next save deletes them.
		/// </summary>
		public void Clear()
		{
			dirties.UnionWith(db.Keys);
			db.Clear();
		}

		public DData Export() => new DData(db);

		internal async ETTask SaveAsync()
		{
			if (dirties.Count == 0)
			{
				return;
			}
			string[] keys = dirties.ToArray();
			dirties.Clear();
			var values = keys.Where(db.ContainsKey).ToDictionary(k => k, k => DData.ToJsonValue(db[k]));
			try
			{
				await domain.Redis.SafeSetMultiHashAsync(domain.GenerateKey(DataKey), values);
				await domain.Redis.RemoveMultiHashAsync(domain.GenerateKey(DataKey), keys.Where(k => !db.ContainsKey(k)).ToArray());
			}
			catch
			{
				dirties.UnionWith(keys);
				throw;
			}
		}
	}

	public abstract class DContainer
	{
		/// <summary>
		/// Marks the child at index for the next save.
		/// </summary>
		public abstract void SetDirty(string index);
	}

	public abstract class DEntity
	{
		public abstract DData Export();
	}

	/// <summary>
	/// One section of child entities keyed by index; each child is saved as one hash field.
	/// </summary>
	public abstract class AGameplayContainer : DContainer
	{
		private readonly DDomain domain;
		private readonly Dictionary<string, DEntity> children = new Dictionary<string, DEntity>();
		private readonly HashSet<string> dirties = new HashSet<string>();

		public abstract string DataKey { get; }

		public int Count => children.Count;

		public IEnumerable<DEntity> Values => children.Values;

		/// <summary>
		/// db is the whole domain data; the children come from this part's own section.
		/// </summary>
		protected AGameplayContainer(DDomain domain, DData db = null)
		{
			this.domain = domain;
			DData section = db?.QueryData(DataKey);
			if (section == null)
			{
				return;
			}
			foreach (var kv in section)
			{
				children[kv.Key] = DefaultCreateChildEntity(kv.Key, false, kv.Value as DData);
			}
		}

		protected static string KEY(int n) => SimpleString.GetString(n);

		protected abstract DEntity DefaultCreateChildEntity(string index, bool isDirty, DData entityDB);

		public DEntity Query(string index) => children.TryGetValue(index, out DEntity entity) ? entity : null;

		public bool Contains(string index) => children.ContainsKey(index);

		/// <summary>
		/// Adds a child marked for saving; one already at index is replaced.
		/// </summary>
		public DEntity New(string index, DData data)
		{
			DEntity entity = DefaultCreateChildEntity(index, true, data);
			children[index] = entity;
			return entity;
		}

		/// <summary>
		/// Removes the child at index; the next save deletes it.
		/// </summary>
		public void Remove(string index)
		{
			if (children.Remove(index))
			{
				dirties.Add(index);
			}
		}

		/// <summary>
		/// Removes every child; the next save deletes them.
		/// </summary>
		public virtual void Clear()
		{
			dirties.UnionWith(children.Keys);
			children.Clear();
		}

		public override void SetDirty(string index) => dirties.Add(index);

		public DData Export()
		{
			var data = new DData();
			foreach (var kv in children)
			{
				data.SetData(kv.Key, kv.Value.Export());
			}
			return data;
		}

		internal async ETTask SaveAsync()
		{
			if (dirties.Count == 0)
			{
				return;
			}
			string[] indexes = dirties.ToArray();
			dirties.Clear();
			string hash = domain.GenerateKey(DataKey);
			var values = new Dictionary<string, string>();
			var removed = new List<string>();
			foreach (string index in indexes)
			{
				if (children.TryGetValue(index, out DEntity entity))
				{
					values[index] = entity.Export().ToRedis();
				}
				else
				{
					removed.Add(index);
				}
			}
			try
			{
				if (values.Count > 0)
				{
					await domain.Redis.SafeSetMultiHashAsync(hash, values);
				}
				foreach (string index in removed)
				{
					await domain.Redis.SafeRemoveHashAsync(hash, index);
				}
			}
			catch
			{
				dirties.UnionWith(indexes);
				throw;
			}
		}
	}

	/// <summary>
	/// One child of a container. Set* marks the whole child for the next save.
	/// </summary>
	public abstract class AGameplayEntity : DEntity
	{
		private readonly DContainer container;
		private readonly DData db;
		protected string m_Index;

		protected AGameplayEntity(DContainer container, string index, DData db, bool isDirty)
		{
			this.container = container;
			this.db = db ?? new DData();
			m_Index = index;
			if (isDirty)
			{
				container.SetDirty(index);
			}
		}

		public string GetString(string key) => db.QueryString(key);

		public void SetString(string key, string value) => Set(key, value);

		public int GetInt(string key) => db.QueryInt(key);

		public int GetInt(string key, int def) => db.QueryInt(key, def);

		public void SetInt(string key, int value) => Set(key, value);

		public long GetLong(string key) => db.QueryLong(key);

		public void SetLong(string key, long value) => Set(key, value);

		public List<string> GetStringList(string key) => db.QueryStringList(key);

		public List<DData> GetDataList(string key) => db.QueryDataList(key);

		public DData GetData(string key) => db.QueryData(key);

		public void SetData(string key, DData value) => Set(key, value);

		public bool GetBoolean(string key, bool def) => db.QueryBoolean(key, def);

		public void SetBoolean(string key, bool value) => Set(key, value);

		public List<int> GetIntList(string key) => db.QueryIntList(key);

		public void Remove(string key)
		{
			db.Remove(key);
			container.SetDirty(m_Index);
		}

		/// <summary>
		/// Stored as a long scaled by scale, e.g. 12.34 with scale 100 is stored as 1234.
		/// </summary>
		public Fix64 GetFix64(string key, int scale) => Fix64.New(GetLong(key)) / scale;

		public void SetFix64(string key, Fix64 value, int scale) => SetLong(key, (long)Math.Round((double)(value * scale)));

		public void Set(string key, object value)
		{
			db.Set(key, value);
			container.SetDirty(m_Index);
		}

		public override DData Export() => new DData(db);
	}
}
