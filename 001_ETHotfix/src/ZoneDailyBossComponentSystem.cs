using ETModel;

namespace ETHotfix
{
	public static class ZoneDailyBossComponentSystem
	{
		/// <summary>
		/// Adds damage to nick's total for the current refresh (Version = today's start), kept in
		/// the Redis hash dailyboss:{Version} (nick -> damage).
		/// </summary>
		public static async ETTask MSG_G2CS_ZONE_DAILYBOSS_ADD_DAMAGE(ZoneDailyBossComponent self, DData args)
		{
			self.Version = DateMgr.Game.GetDayStartTime();
			await Redis.USER.EvalAsIntAsync(nameof(RedisLua_DailyBossDamage), new[] { RedisConst.GenerateKey("dailyboss", self.Version.ToString()) }, new[] { args.QueryString("nick"), args.QueryLong("damage").ToString() });
		}
	}

	/// <summary>
	/// KEYS: the damage hash; ARGV: nick, damage. Returns nick's new total.
	/// </summary>
	[RedisLua]
	public sealed class RedisLua_DailyBossDamage : ARedisLua
	{
		protected override string LuaBody => "return redis.call('hincrby', KEYS[1], ARGV[1], ARGV[2])";
	}
}
