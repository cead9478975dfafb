using ETModel;

namespace ETHotfix
{
	[ObjectSystem]
	public class LoginServerComponentAwakeSystem : AwakeSystem<LoginServerComponent>
	{
		public override void Awake(LoginServerComponent self)
		{
			LoginServerComponentSystem.LoadAsync(self).Coroutine();
		}
	}

	/// <summary>
	/// Role bindings in Redis: hash login:dist:{dist} (role -> account), hash
	/// login:account:{account} (role -> dist) and hash login:registered (dist -> bound roles).
	/// Every reply is {code, ...}: code 0 is success, else code 1 with msg.
	/// </summary>
	public static class LoginServerComponentSystem
	{
		private const string RegisteredKey = "login:registered";

		private static string DistKey(int dist) => RedisConst.GenerateKey("login:dist", dist.ToString());

		private static string AccountKey(string account) => RedisConst.GenerateKey("login:account", account);

		private static DData Fail(string msg) => new DData("code", 1, "msg", msg);

		public static async ETTask LoadAsync(LoginServerComponent self)
		{
			foreach (var kv in await Redis.USER.GetHashAllAsync(RegisteredKey))
			{
				// A count a bind already set is newer than the one read here.
				self.Registered.TryAdd(int.Parse(kv.Key), int.Parse(kv.Value));
			}
		}

		/// <summary>
		/// The latest state the game server of a dist reported (e.g. its online count), stamped.
		/// </summary>
		public static ETTask MSG_G2L_REPORT_STATE(LoginServerComponent self, DData args)
		{
			var state = new DData(args);
			state.SetLong("at", DateMgr.Game.Now);
			self.States[args.QueryInt("dist")] = state;
			return ETTask.CompletedTask;
		}

		/// <summary>
		/// The GM registers the role guid for the account; the registered count is written with it.
		/// </summary>
		public static ETTask<DData> GMRegister(LoginServerComponent self, string account, int dist, string guid)
		{
			return CMD_G2L_BIND_ROLE(self, account, dist, guid);
		}

		public static int GetRegistered(LoginServerComponent self, int dist)
		{
			return self.Registered.GetValueOrDefault(dist);
		}

		/// <summary>
		/// Binds role to account in dist (again to the same account is fine, to another is not);
		/// answers with num, the roles now bound in dist.
		/// </summary>
		public static async ETTask<DData> CMD_G2L_BIND_ROLE(LoginServerComponent self, string account, int dist, string role)
		{
			if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(role))
			{
				return Fail("missing account or role");
			}
			long num = await Redis.USER.EvalAsIntAsync(nameof(RedisLua_LoginBind), new[] { DistKey(dist), AccountKey(account), RegisteredKey }, new[] { role, account, dist.ToString() });
			if (num < 0)
			{
				return Fail("role bound to another account");
			}
			self.Registered[dist] = (int)num;
			return new DData("code", 0, "account", account, "dist", dist, "role", role, "num", num);
		}

		public static async ETTask<DData> CMD_G2L_UNBIND_ROLE(LoginServerComponent self, string account, int dist, string role)
		{
			if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(role))
			{
				return Fail("missing account or role");
			}
			long num = await Redis.USER.EvalAsIntAsync(nameof(RedisLua_LoginUnbind), new[] { DistKey(dist), AccountKey(account), RegisteredKey }, new[] { role, account, dist.ToString() });
			if (num < 0)
			{
				return Fail("role not bound");
			}
			self.Registered[dist] = (int)num;
			return new DData("code", 0, "account", account, "dist", dist, "role", role, "num", num);
		}

		/// <summary>
		/// Moves role, bound to account in dist, to target.
		/// </summary>
		public static async ETTask<DData> CMD_G2L_TRANSFER_ROLE(LoginServerComponent self, string account, string target, int dist, string role)
		{
			if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(target) || string.IsNullOrEmpty(role))
			{
				return Fail("missing account or role");
			}
			long moved = await Redis.USER.EvalAsIntAsync(nameof(RedisLua_LoginTransfer), new[] { DistKey(dist), AccountKey(account), AccountKey(target) }, new[] { role, account, target, dist.ToString() });
			if (moved < 0)
			{
				return Fail("role not bound");
			}
			return new DData("code", 0, "account", account, "target", target, "dist", dist, "role", role);
		}

		/// <summary>
		/// How many roles the account has bound: num in all, dists {"dist": count}.
		/// </summary>
		public static async ETTask<DData> CMD_D2L_QUERY_ROLES(LoginServerComponent self, DData args)
		{
			string account = args.QueryString("account");
			if (string.IsNullOrEmpty(account))
			{
				return Fail("missing account");
			}
			Dictionary<string, string> roles = await Redis.USER.GetHashAllAsync(AccountKey(account));
			var dists = new DData();
			foreach (string dist in roles.Values)
			{
				dists.AddInt(dist, 1);
			}
			return new DData("code", 0, "account", account, "num", roles.Count, "dists", dists);
		}

		/// <summary>
		/// The account's roles: roles [{role, dist}].
		/// </summary>
		public static async ETTask<DData> CMD_P2L_QUERY_ROLE_INFO(LoginServerComponent self, DData args)
		{
			string account = args.QueryString("account");
			if (string.IsNullOrEmpty(account))
			{
				return Fail("missing account");
			}
			Dictionary<string, string> roles = await Redis.USER.GetHashAllAsync(AccountKey(account));
			List<DData> list = roles.Select(kv => new DData("role", kv.Key, "dist", int.Parse(kv.Value))).ToList();
			return new DData("code", 0, "account", account, "roles", list);
		}

		/// <summary>
		/// Lets the account into dist when that dist's game server has reported; answers with the
		/// account's roles there and the server's reported state.
		/// </summary>
		public static async ETTask<DData> CMD_D2L_LOGIN_USER(LoginServerComponent self, DData args)
		{
			string account = args.QueryString("account");
			int dist = args.QueryInt("dist");
			if (string.IsNullOrEmpty(account))
			{
				return Fail("missing account");
			}
			if (!self.States.TryGetValue(dist, out DData server))
			{
				return Fail("dist not open");
			}
			Dictionary<string, string> roles = await Redis.USER.GetHashAllAsync(AccountKey(account));
			List<string> inDist = roles.Where(kv => kv.Value == dist.ToString()).Select(kv => kv.Key).ToList();
			return new DData("code", 0, "account", account, "dist", dist, "roles", inDist, "server", server);
		}
	}

	/// <summary>
	/// KEYS: dist hash, account hash, registered hash; ARGV: role, account, dist. -1 when the role
	/// is bound to another account, else the roles now bound in the dist.
	/// </summary>
	[RedisLua]
	public sealed class RedisLua_LoginBind : ARedisLua
	{
		protected override string LuaBody => @"
local owner = redis.call('hget', KEYS[1], ARGV[1])
if owner and owner ~= ARGV[2] then return -1 end
redis.call('hset', KEYS[1], ARGV[1], ARGV[2])
redis.call('hset', KEYS[2], ARGV[1], ARGV[3])
local n = redis.call('hlen', KEYS[1])
redis.call('hset', KEYS[3], ARGV[3], n)
return n";
	}

	/// <summary>
	/// Same keys and args as RedisLua_LoginBind; -1 when the role is not bound to the account.
	/// </summary>
	[RedisLua]
	public sealed class RedisLua_LoginUnbind : ARedisLua
	{
		protected override string LuaBody => @"
if redis.call('hget', KEYS[1], ARGV[1]) ~= ARGV[2] then return -1 end
redis.call('hdel', KEYS[1], ARGV[1])
redis.call('hdel', KEYS[2], ARGV[1])
local n = redis.call('hlen', KEYS[1])
redis.call('hset', KEYS[3], ARGV[3], n)
return n";
	}

	/// <summary>
	/// KEYS: dist hash, account hash, target hash; ARGV: role, account, target, dist. -1 when the
	/// role is not bound to the account.
	/// </summary>
	[RedisLua]
	public sealed class RedisLua_LoginTransfer : ARedisLua
	{
		protected override string LuaBody => @"
if redis.call('hget', KEYS[1], ARGV[1]) ~= ARGV[2] then return -1 end
redis.call('hset', KEYS[1], ARGV[1], ARGV[3])
redis.call('hdel', KEYS[2], ARGV[1])
redis.call('hset', KEYS[3], ARGV[1], ARGV[4])
return 1";
	}
}
