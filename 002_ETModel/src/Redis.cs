using System.Text.Json;
using StackExchange.Redis;

namespace ETModel
{
	/// <summary>
	/// The process's Redis connection. USER is the database that domains, modules and mailboxes use.
	/// </summary>
	public static class Redis
	{
		private static ConnectionMultiplexer connection;

		public static RedisDB USER { get; private set; }

		public static void Connect(string address)
		{
			connection = ConnectionMultiplexer.Connect(address);
			USER = new RedisDB(connection.GetDatabase());
		}

		public static void Close()
		{
			connection?.Dispose();
			connection = null;
			USER = null;
		}

		/// <summary>
		/// Reads one stored JSON value; a DData is parsed the way DData stores itself.
		/// </summary>
		public static T Deserialize<T>(string json)
		{
			if (typeof(T) == typeof(DData))
			{
				return (T)(object)DData.RestoreJson(json);
			}
			return JsonSerializer.Deserialize<T>(json);
		}
	}

	/// <summary>
	/// Hash and script commands on one Redis database. Awaits resume on the game thread through its
	/// synchronization context. The Safe* writes retry a failed write, then throw.
	/// </summary>
	public class RedisDB
	{
		private const int SafeTries = 3;

		private static readonly Dictionary<string, string> scripts = new Dictionary<string, string>();

		private readonly IDatabase db;

		public RedisDB(IDatabase db)
		{
			this.db = db;
		}

		/// <summary>
		/// Null when the field is missing.
		/// </summary>
		public async ETTask<string> GetHashAsync(string key, string field)
		{
			return await db.HashGetAsync(key, field);
		}

		/// <summary>
		/// One value per field, in the same order, null for a missing field.
		/// </summary>
		public async ETTask<List<string>> GetMultiHashAsync(string key, string[] fields)
		{
			RedisValue[] values = await db.HashGetAsync(key, Array.ConvertAll(fields, f => (RedisValue)f));
			return values.Select(v => (string)v).ToList();
		}

		public async ETTask SetHashAsync(string key, string field, string value)
		{
			await db.HashSetAsync(key, field, value);
		}

		public async ETTask<List<string>> GetHashKeysAsync(string key)
		{
			RedisValue[] fields = await db.HashKeysAsync(key);
			return fields.Select(f => (string)f).ToList();
		}

		/// <summary>
		/// The keys that match pattern (e.g. "legion:*"), scanned a page at a time.
		/// </summary>
		public async ETTask<List<string>> ScanKeysAsync(string pattern)
		{
			var keys = new List<string>();
			IServer server = db.Multiplexer.GetServer(db.Multiplexer.GetEndPoints()[0]);
			await foreach (RedisKey key in server.KeysAsync(db.Database, pattern))
			{
				keys.Add(key);
			}
			return keys;
		}

		public async ETTask<Dictionary<string, string>> GetHashAllAsync(string key)
		{
			HashEntry[] entries = await db.HashGetAllAsync(key);
			return entries.ToDictionary(e => (string)e.Name, e => (string)e.Value);
		}

		public async ETTask RemoveMultiHashAsync(string key, string[] fields)
		{
			await db.HashDeleteAsync(key, Array.ConvertAll(fields, f => (RedisValue)f));
		}

		/// <summary>
		/// Each field of the DData is stored as the JSON text of its value.
		/// </summary>
		public ETTask SafeSaveDDataAsync(string key, DData fields)
		{
			HashEntry[] entries = fields.Select(kv => new HashEntry(kv.Key, DData.ToJsonValue(kv.Value))).ToArray();
			return Safe(() => db.HashSetAsync(key, entries));
		}

		public ETTask SafeSetHashAsync(string key, string field, string value)
		{
			return Safe(() => db.HashSetAsync(key, field, value));
		}

		public ETTask SafeRemoveHashAsync(string key, string field)
		{
			return Safe(() => db.HashDeleteAsync(key, field));
		}

		public ETTask SafeSetMultiHashAsync(string key, Dictionary<string, string> values)
		{
			HashEntry[] entries = values.Select(kv => new HashEntry(kv.Key, kv.Value)).ToArray();
			return Safe(() => db.HashSetAsync(key, entries));
		}

		/// <summary>
		/// Adds member with score, or raises its score when greater; a lower score is ignored.
		/// </summary>
		public async ETTask SortedSetAddGreaterAsync(string key, string member, double score)
		{
			await db.SortedSetAddAsync(key, member, score, SortedSetWhen.GreaterThan);
		}

		public async ETTask<long> SortedSetLengthAsync(string key)
		{
			return await db.SortedSetLengthAsync(key);
		}

		/// <summary>
		/// The member's place counted from the highest score, from 0; null when absent.
		/// </summary>
		public async ETTask<long?> SortedSetRankDescendingAsync(string key, string member)
		{
			return await db.SortedSetRankAsync(key, member, Order.Descending);
		}

		/// <summary>
		/// The first count members from the highest score, with their scores.
		/// </summary>
		public async ETTask<List<(string member, double score)>> SortedSetRangeDescendingAsync(string key, int count)
		{
			SortedSetEntry[] entries = await db.SortedSetRangeByRankWithScoresAsync(key, 0, count - 1, Order.Descending);
			return entries.Select(e => ((string)e.Element, e.Score)).ToList();
		}

		/// <summary>
		/// The members whose score lies from min to max, the highest first, at most count.
		/// </summary>
		public async ETTask<List<(string member, double score)>> SortedSetRangeByScoreAsync(string key, double min, double max, int count)
		{
			SortedSetEntry[] entries = await db.SortedSetRangeByScoreWithScoresAsync(key, min, max, Exclude.None, Order.Descending, 0, count);
			return entries.Select(e => ((string)e.Element, e.Score)).ToList();
		}

		/// <summary>
		/// Runs the script of the [RedisLua] class named scriptName and reads its reply as an integer.
		/// </summary>
		public async ETTask<long> EvalAsIntAsync(string scriptName, string[] keys, string[] argv)
		{
			RedisResult result = await db.ScriptEvaluateAsync(GetScript(scriptName),
				Array.ConvertAll(keys, k => (RedisKey)k), Array.ConvertAll(argv, v => (RedisValue)v));
			return (long)result;
		}

		private static string GetScript(string name)
		{
			if (scripts.TryGetValue(name, out string body))
			{
				return body;
			}
			Type type = Game.EventSystem.GetTypes(typeof(RedisLuaAttribute))
				.FirstOrDefault(t => t.Name == name && !t.IsAbstract && typeof(ARedisLua).IsAssignableFrom(t));
			if (type == null)
			{
				throw new InvalidOperationException($"no [RedisLua] script named {name}");
			}
			body = ((ARedisLua)Activator.CreateInstance(type)).Body;
			scripts[name] = body;
			return body;
		}

		private static async ETTask Safe(Func<Task> write)
		{
			for (int i = 1; ; i++)
			{
				try
				{
					await write();
					return;
				}
				catch (Exception e) when (i < SafeTries)
				{
					Log.Warning($"redis write failed, try {i}: {e.Message}");
				}
				await Task.Delay(100 * i);
			}
		}
	}

	public static class RedisConst
	{
		/// <summary>
		/// The hash name of one section of an owner, e.g. ("ZoneCup:1", "p1") gives "ZoneCup:1:p1".
		/// </summary>
		public static string GenerateKey(string owner, string name) => owner + ":" + name;

		/// <summary>
		/// The hash of one push type, e.g. ("push_noti", 3) gives "push_noti:3".
		/// </summary>
		public static string PUSH_KEY(string prefix, int id) => prefix + ":" + id;
	}

	/// <summary>
	/// Marks an ARedisLua class; EvalAsIntAsync finds it by class name.
	/// </summary>
	public class RedisLuaAttribute : BaseAttribute
	{
	}

	/// <summary>
	/// One Lua script run by RedisDB.EvalAsIntAsync.
	/// </summary>
	public abstract class ARedisLua
	{
		protected abstract string LuaBody { get; }

		internal string Body => LuaBody;
	}
}
