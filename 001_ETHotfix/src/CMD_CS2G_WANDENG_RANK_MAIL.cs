/*
 * Stores a rank mail in the recipient's Redis mailbox on the game server, then notifies the
 * player. After validation, the RedisLua_WandengRankMail script checks the dedup hash first: if
 * the key is already there, it returns the mailbox's current version, or the recorded one, and
 * writes nothing, so a resent command adds no second mail. Otherwise it increments the version
 * field, stores the mail under the new version and records the key. All three writes run in one
 * script.
 */
using System;
using ETModel;

namespace ETHotfix
{
    [RedisLua]
    public sealed class RedisLua_WandengRankMail : ARedisLua
    {
        protected override string LuaBody => @"
local old = redis.call('hget', KEYS[3], ARGV[2])
if old then return tonumber(redis.call('hget', KEYS[2], ARGV[1]) or old) end
local version = redis.call('hincrby', KEYS[2], ARGV[1], 1)
redis.call('hset', KEYS[1], version, ARGV[3])
redis.call('hset', KEYS[3], ARGV[2], version)
return version
";
    }

    /// <summary>
    /// 发放排名邮件（收件角色所在的游戏服）。版本号、邮件体、去重三件套在Redis单Lua脚本内原子落库，成功后通知玩家新邮件版本。
    /// </summary>
    public sealed class CMD_CS2G_WANDENG_RANK_MAIL : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_CS2G_WANDENG_RANK_MAIL;

        public override async ETTask<DData> Handle(DData args)
        {
            string guid = args.QueryString("guid"), kind = args.QueryString("kind"), key = args.QueryString("key");
            DData mail = args.QueryData("mail");
            // The key has to equal id:start:kind:guid built from the same args; for example, id 3,
            // start 100, kind player and guid g1 give 3:100:player:g1.
            string expectedKey = args.QueryInt("id") + ":" + args.QueryLong("start") + ":" + kind + ":" + guid;
            // This only runs on the recipient's game server. It rejects an empty guid, a key mismatch, a
            // kind other than player or legion, a missing mail component, and a missing title,
            // content or attachments.
            if (!AppTypeHelper.Is(App.AppType, AppType.Game) || string.IsNullOrEmpty(guid)
                || key != expectedKey || (kind != "player" && kind != "legion") || mail == null
                || SingleEntity<MailComponent>.Instance == null || string.IsNullOrEmpty(mail.QueryString("title"))
                || string.IsNullOrEmpty(mail.QueryString("content")) || mail.QueryDataArray("attach", false) == null
                || mail.QueryDataArray("attach", false).Length == 0)
                return new DData("accepted", false, "reason", "invalid_rank_mail");
            string[] keys = { RedisMailBox.GetHashId(guid, "m"), RedisMailBox.GetVersionHash(guid), guid + ":wandeng:rankmail" };
            string[] argv = { "m", key, mail.ToRedis() };
            long version = await SingleEntity<MailComponent>.Instance.MB.Redis.EvalAsIntAsync("RedisLua_WandengRankMail", keys, argv);
            if (version <= 0L) throw new InvalidOperationException("万灯排名邮件写入未返回有效版本");
            // A replayed key also gets here, so message 7 is sent again, carrying the version the
            // script returned.
            SingleComponent<PlayerComponent>.Instance.Send(guid, 7, new DData("version", version));
            return new DData("accepted", true, "version", version);
        }
    }
}
