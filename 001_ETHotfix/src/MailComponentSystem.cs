using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// Stores a mail in a mailbox. KEYS are the mail hash and the version hash, ARGV the box and
	/// the mail; the box's version goes up by one and the mail is stored under it.
	/// </summary>
	[RedisLua]
	public sealed class RedisLua_MailPost : ARedisLua
	{
		protected override string LuaBody => @"
local version = redis.call('hincrby', KEYS[2], ARGV[1], 1)
redis.call('hset', KEYS[1], version, ARGV[2])
return version
";
	}

	public static class MailComponentSystem
	{
		/// <summary>
		/// Puts the mail in the role's personal mailbox; the role's client, when online, is told
		/// the box's new version.
		/// </summary>
		public static void Post(Mail mail, string guid)
		{
			PostAsync(mail, guid).Coroutine();
		}

		private static async ETTask PostAsync(Mail mail, string guid)
		{
			DData data = mail.Export();
			string[] keys = { RedisMailBox.GetHashId(guid, "m"), RedisMailBox.GetVersionHash(guid) };
			long version = await Redis.USER.EvalAsIntAsync(nameof(RedisLua_MailPost), keys, new[] { "m", data.ToRedis() });
			if (mail.Logged)
			{
				Log.Info($"mail {version} to {guid}: {data.QueryString("title")}");
			}
			PlayerComponent.Instance?.Send(guid, 7, new DData("version", version));
		}
	}
}
