// 协议号分配表 - 所有 CMD/MSG 常量集中管理
// 规则：CMD=请求（可扩展），MSG=推送/通知
namespace ETHotfix
{
    /// <summary>
    /// Defines the message ids exchanged between processes as public ushort constants, grouped into
    /// #region blocks whose labels give the number range each group is meant to use. C# const
    /// members are implicitly static, so callers read them as IMSGID.NAME and can use them directly
    /// as switch case labels. Because they are compile-time constants, each value is copied into
    /// every assembly that references it, so a changed number only takes effect once those
    /// assemblies are rebuilt. The blocks are not in numeric order in the source, so finding a free
    /// number means searching the whole class. No two constants here share a value, and the
    /// largest, 17414, is far below ushort's limit of 65535.
    /// </summary>
    public class IMSGID
    {
        #region GM指令 101-1000
        /// <summary>
        /// GM ids use only 101-107 of the labeled 101-1000 block. Requests and their replies sit
        /// next to each other, as in 101 and 102, where the two direction tags in the name are
        /// swapped between the pair.
        /// </summary>
        public const ushort CMD_G2CS_GM_COMMAND = 101;
        public const ushort MSG_CS2G_GM_COMMAND = 102;
        public const ushort CMD_G2G_GM_COMMAND = 103;
        public const ushort CMD_G2AS_GM_COMMAND = 104;
        public const ushort MSG_AS2G_GM_COMMAND = 105;
        public const ushort CMD_G2M_GM_COMMAND = 106;
        /// <summary>
        /// 107 is the highest GM id, so 108 is the next number that stays inside the labeled GM
        /// range.
        /// </summary>
        public const ushort MSG_M2A_GM_COMMAND = 107;
        #endregion

        #region 管理服务器(M) 1001-2000
        /// <summary>
        /// The manager block runs without gaps from 1001 to 1010. Several names come in pairs that
        /// differ only in prefix or direction tag, such as 1003 and 1004, or 1005 through 1007, so
        /// a reply id usually sits beside its request.
        /// </summary>
        public const ushort MSG_A2M_REPORT_STATE = 1001;
        public const ushort CMD_M2A_QUERY_STATE = 1002;
        public const ushort MSG_A2M_SERVER_READY = 1003;
        public const ushort MSG_M2A_SERVER_READY = 1004;
        public const ushort CMD_M2A_ADMIN_OPER = 1005;
        public const ushort CMD_A2M_ADMIN_OPER = 1006;
        public const ushort MSG_M2A_ADMIN_OPER = 1007;
        public const ushort CMD_A2M_LOAD_WHITELIST = 1008;
        public const ushort CMD_A2M_LOAD_WORD_FILTER = 1009;
        public const ushort CMD_A2M_LOAD_DIST_ALIAS = 1010;
        /// <summary>
        /// 1901 stands apart from the 1001-1010 run and is the only S2S-tagged id in this class.
        /// Both 1011-1900 and 1902-2000 are unassigned here.
        /// </summary>
        public const ushort CMD_S2S_GET_GAMEPLAY_DATA = 1901;
        #endregion

        #region 2001-3000
        /// <summary>
        /// This block has no server label in its region name. It uses 2001-2005 of its 2001-3000
        /// range, and every name carries a 2A tag, whichever process sends it.
        /// </summary>
        public const ushort CMD_L2A_VERIFY_LOGIN = 2001;
        public const ushort MSG_G2A_REPORT_LOGIN = 2002;
        public const ushort MSG_G2A_REPORT_LOGOUT = 2003;
        public const ushort MSG_G2A_REPORT_CHARGE = 2004;
        public const ushort CMD_G2A_GM_REGISTER = 2005;
        #endregion

        #region 平台(P) 3001-4000
        /// <summary>
        /// Platform ids run without gaps from 3001 to 3010, and all of them use the CMD prefix.
        /// 3002 and 3008 share the QUERY_ROLE_INFO suffix but are sent to different targets, so
        /// each target has its own id.
        /// </summary>
        public const ushort CMD_P2D_QUERY_LOGIN_HISTORY = 3001;
        public const ushort CMD_P2L_QUERY_ROLE_INFO = 3002;
        public const ushort CMD_P2G_EMALL_CHECK_CHARGE = 3003;
        public const ushort CMD_P2G_EMALL_BUILD_ORDER = 3004;
        public const ushort CMD_P2M_EMAIL_LEIDIAN = 3005;
        public const ushort CMD_P2M_EMAIL_HIVE = 3006;
        public const ushort CMD_P2G_STORE_REFUND = 3007;
        public const ushort CMD_P2G_QUERY_ROLE_INFO = 3008;
        public const ushort CMD_P2G_QUERY_ONLINE = 3009;
        public const ushort CMD_P2G_EMALL_REWARD = 3010;
        #endregion

        #region 账号服务器(L) 4001-5000
        /// <summary>
        /// The 4001-4015 run has no gaps but mixes G2L, L2G and D2L tags. The number therefore
        /// tells you the block and not the direction, which is only visible in the name.
        /// </summary>
        public const ushort MSG_G2L_REPORT_STATE = 4001;
        public const ushort CMD_G2L_GM_REGISTER = 4002;
        public const ushort CMD_G2L_BLOCK_USER = 4003;
        public const ushort CMD_G2L_UNBLOCK_USER = 4004;
        public const ushort CMD_G2L_BAN_CHAT = 4005;
        public const ushort CMD_G2L_UNBAN_CHAT = 4006;
        public const ushort CMD_G2L_QUERY_REGISTERED = 4007;
        public const ushort CMD_L2G_QUERY_ROLE_INFO = 4008;
        public const ushort MSG_L2G_SERVER_READY = 4009;
        public const ushort CMD_D2L_QUERY_ROLES = 4010;
        public const ushort CMD_L2G_QUERY_LOGIN_ROLE = 4011;
        public const ushort CMD_G2L_UNBIND_ROLE = 4012;
        public const ushort CMD_G2L_BIND_ROLE = 4013;
        public const ushort CMD_G2L_TRANSFER_ROLE = 4014;
        public const ushort CMD_D2L_LOGIN_USER = 4015;
        #endregion

        #region G2B 8001-9000
        /// <summary>
        /// The 8001-9000 block uses only 8001-8004. 8005 is the next free value in its range.
        /// </summary>
        public const ushort CMD_G2B_BATTLE_CHECK = 8001;
        public const ushort CMD_G2B_BATTLE_TEST = 8002;
        public const ushort CMD_M2B_SET_BATTLE_PRIORITY = 8003; // MAIN -> BATTLE: 配置优先级战斗到期时间
        public const ushort CMD_M2B_SET_BATTLE_PRIORITY_AGING = 8004; // MAIN -> BATTLE: 查询队伍优先级状态
        #endregion

        #region 排榜服务器(S)
        /// <summary>
        /// The region label gives no number range. In practice this block holds a main run
        /// 9001-9028 followed by sub-groups that start at 9201, 9211 and 9231, and 9029-9200 is
        /// unassigned here.
        /// </summary>
        public const ushort MSG_G2CS_SERVER_READY = 9001;            // G->S: 注册(auth=秘钥)
        public const ushort CMD_G2CS_QUERY_FIGURES = 9002;           // G->S: 查询区服所有战力(cls,fun,id)
        public const ushort MSG_G2CS_SYNC_FIGURES = 9003;            // G->S: 同步战力(tag,power)
        /// <summary>
        /// Most rank operations here have a same-named G2AS twin in the 10001 block, but the
        /// numbers cannot be derived from each other. RANK_INSERT is 9004 against 10006, a gap of
        /// 1002, while RANK_INSERT_BATCH is 9018 against 10007, a gap of -1011. Any mapping between
        /// the two sets has to go name by name.
        /// </summary>
        public const ushort CMD_G2CS_RANK_INSERT = 9004;             // G->S: 插入排行榜数据(key,id,data)
        public const ushort CMD_G2CS_RANK_DELETE = 9005;             // G->S: 删除排行榜数据(key,id)
        public const ushort CMD_G2CS_RANK_DROP = 9006;               // G->S: 删除排行榜(key)
        public const ushort CMD_G2CS_RANK_COUNT = 9007;              // G->S: 获取排行榜数量(key)
        public const ushort CMD_G2CS_RANK_QUERY = 9008;              // G->S: 查询排行榜数据(key,id)
        public const ushort CMD_G2CS_RANK_QUERY_INDEX = 9009;        // G->S: 查询排名(key,id)
        public const ushort CMD_G2CS_RANK_QUERY_RANGE = 9010;        // G->S: 查询排名范围(name,begin,num)
        public const ushort CMD_G2CS_RANK_QUERY_RANGE_BY_SCORE = 9011; // G->S: 查询排名范围(name,max,min)
        public const ushort CMD_G2CS_RANK_QUERY_TOP = 9012;          // G->S: 查询前10(key)
        public const ushort CMD_G2CS_RANK_QUERY_BOARD = 9013;        // G->S: 查询排行榜(cls,key,num)
        /// <summary>
        /// TOP1_BATCH, SYNC_LEGION_FIGURES, THEME_RANK_BALANCE and later entries up to 9028 have no
        /// G2AS twin with the same suffix in the 10001 block. Only part of this run is mirrored
        /// there.
        /// </summary>
        public const ushort CMD_G2CS_RANK_QUERY_TOP1_BATCH = 9014;   // G->S: 批量查询前1(keys)
        public const ushort MSG_G2CS_SYNC_LEGION_FIGURES = 9015;     // G->S: 同步军团战力(lgid,lvl,power)
        public const ushort CMD_G2CS_RANK_INCREMENT = 9016;          // G->S: 增加排行榜(key,id,data)
        public const ushort MSG_G2CS_THEME_RANK_BALANCE = 9017;      // G->S: 活动排行榜结算(key,date,size)
        /// <summary>
        /// BATCH and BATCH2 are separate ids, 9018 and 9019, each with its own argument layout. The
        /// G2AS twins keep that split as 10007 and 10008.
        /// </summary>
        public const ushort CMD_G2CS_RANK_INSERT_BATCH = 9018;       // G->S: 批量插入排行榜数据(key,list)
        public const ushort CMD_G2CS_RANK_INSERT_BATCH2 = 9019;      // G->S: 批量插入排行榜2(cls,keys,list)
        public const ushort MSG_G2CS_UPDATE_PVP_POWER = 9020;        // G->S: 更新PVP排行榜战力(id,key,power) — 雷电激战上榜时上报其他进程战力
        public const ushort MSG_G2CS_WORLD_LOAD_DATA = 9021;         // G->S: 进程就绪后上报世界数据(id,data)
        public const ushort CMD_CS2G_RANK_QUERY_TOP = 9022;          // S->GM: 查询排行榜前N(id,key,num)
        public const ushort CMD_G2CS_RANK_TRUNCATE = 9023;           // G->S: 截断排行榜到 N 条(key,max)
        /// <summary>
        /// For the raw and around ids the G2AS twins sit exactly 999 higher: 9024 maps to 10023,
        /// 9025 to 10024 and 9026 to 10025. That offset holds only for these and for TRUNCATE, 9023
        /// to 10022, and not for the rest of the rank set.
        /// </summary>
        public const ushort CMD_G2CS_RANK_INSERT_RAW = 9024;         // G->S: 插入原始 JSON 数据(key,id,raw) — add_zset_top500 兼容路径
        public const ushort CMD_G2CS_RANK_GET_RAW = 9025;            // G->S: 取回原始 JSON 数据(key,id) — get_zset_item 兼容路径
        public const ushort CMD_G2CS_RANK_QUERY_AROUND = 9026;       // G->S: 查询自己+前一名的排行数据(key,id)
        public const ushort MSG_G2CS_SYNC_OPEN_TIME = 9027;          // G->S: 同步开服时间(zone)
        /// <summary>
        /// The REFRESH_LATEST_FIGURES suffix appears on five ids across three blocks: 9028, 7044,
        /// 10027, 10028 and 10029. Each has a different direction tag, so renumbering one means
        /// finding all five by suffix.
        /// </summary>
        public const ushort CMD_G2CS_REFRESH_LATEST_FIGURES = 9028;  // G->S: 刷新玩家最新战力

        // ### 单人竞技(Dan)
        public const ushort CMD_G2CS_ZONEDAN_JOIN = 9201;            // G->S: 进入匹配池(id)
        /// <summary>
        /// The single-player sub-group uses 9201-9204. MATE and BATTLE_OVER are CMD, while
        /// REMOVE_BATTLE at 9203 is a MSG between them.
        /// </summary>
        public const ushort CMD_G2CS_ZONEDAN_MATE = 9202;            // G->S: 匹配(id,group)
        public const ushort MSG_G2CS_ZONEDAN_REMOVE_BATTLE = 9203;   // G->S: 移除战报(id,battleno)
        public const ushort CMD_G2CS_ZONEDAN_BATTLE_OVER = 9204;     // G->S: 战斗结算(id,battleno,res,acttype)

        // ### ZoneCup(全服杯赛)
        public const ushort MSG_G2CS_ZONECUP_SYNC_REMOTE = 9211;     // G->S:全服杯赛同步组队
        /// <summary>
        /// ZoneCup ids run from 9211 to 9222. The suffixes from SYNC_REMOTE through RESET reappear
        /// in the same order in the legion cup, starting at 13701, and the destiny-arena cup,
        /// starting at 17205.
        /// </summary>
        public const ushort MSG_CS2G_ZONECUP_SYNC_REMOTE = 9212;     // S->G:同步组队
        public const ushort CMD_G2CS_ZONECUP_VOTE = 9213;            // G2S.全服杯赛投票
        public const ushort CMD_G2CS_ZONECUP_VOTE_LIST = 9214;       // G2S.获取可投票队伍
        public const ushort CMD_G2CS_ZONECUP_VOTE_MATCH = 9215;      // G2S.投票记录
        public const ushort CMD_CS2G_ZONECUP_VOTE = 9216;            // GS2.投票结果通知
        public const ushort CMD_G2CS_ZONECUP_LOAD_GROUPS = 9217;     // G2S.查询
        public const ushort CMD_G2CS_ZONECUP_LOAD_MATCH = 9218;      // G2S.查询
        public const ushort CMD_G2CS_ZONECUP_MY_MATCH = 9219;        // G2S.查询
        public const ushort CMD_G2CS_ZONECUP_UPDATE_TEAM = 9220;     // G2S.更新队伍
        public const ushort MSG_CS2G_ZONECUP_RESET = 9221;           // S2G.重置
        /// <summary>
        /// DAN_RANK at 9222 is where ZoneCup stops matching the legion cup sequence: at the same
        /// position, 13712 is LAST_CHAMPION.
        /// </summary>
        public const ushort CMD_G2CS_ZONECUP_DAN_RANK = 9222;        // G2S:查询全区单人杯赛积分排行榜

        // ### 众神之域(GodRegion)
        public const ushort CMD_G2CS_GODREGION_GET_TOP3 = 9231;      // G->S: 获取三强(找自己分区的三强)(req:zone,nick,partid) (ack:nicks)
        public const ushort CMD_G2CS_GODREGION_GET_ALL = 9232;       // G->S: 获取可战斗的天神列表(req:zone,nick,partid) (ack:nicks)
        /// <summary>
        /// CHECK_BATTLE, REMOVE_BATTLE and BATTLE_OVER at 9233-9235 use the same suffixes, in the
        /// same check, remove, settle order, as the single-player ids at 9203-9204. Each feature
        /// still has its own numbers.
        /// </summary>
        public const ushort CMD_G2CS_GODREGION_CHECK_BATTLE = 9233;  // G->S: 判断该玩家是否可战斗,是TRUE,否FALSE(req:zone,nick,partid)
        public const ushort MSG_G2CS_GODREGION_REMOVE_BATTLE = 9234; // G->S: 移除排行战报信息(req:zone,nick,partid)
        public const ushort CMD_G2CS_GODREGION_BATTLE_OVER = 9235;   // G->S: 战斗结算(req:zone,nick,partid,group)
        public const ushort CMD_G2CS_GODREGION_SYNC_DATA = 9236;     // G->S: 同步众神天赐排行数据(req:zone,nick,data)
        public const ushort CMD_G2CS_GODREGION_HOST_DATA = 9237;     // G->S: 查询治内统计(req:zone,nick,data)
        public const ushort CMD_G2CS_GODREGION_HOST_ALL_DATA = 9238; // G->S: 查询治内统计,区所有数据(req:zone)
        public const ushort CMD_G2CS_GODREGION_TO_GUARD = 9329;      // G->S: 提名守护军(nick,zone,playerId) ($D:GGodRegion,$M:ActorZoneId)
        /// <summary>
        /// The host and grayer request ids from 9240 onward run without gaps up to 9252. The last
        /// three, 9250-9252, are the ones whose comments describe a reply or push.
        /// </summary>
        public const ushort CMD_G2CS_GODREGION_HOST_REQUEST = 9240;  // G->S: 神域主向服务器请求成为守护军(nick,zone,playerId)
        public const ushort CMD_G2CS_GODREGION_REQUEST_GRAYER = 9241;        // G->S: 神域主请求添加灰衣人(nick,zone,playerId,tarid)
        public const ushort CMD_G2CS_GODREGION_REQUEST_GRAYER_ARGEE = 9242;  // G->S: 神域主同意添加灰衣人(nick,zone,playerId)
        public const ushort CMD_G2CS_GODREGION_REQUEST_GRAYER_REFUES = 9243; // G->S: 神域主拒绝添加灰衣人(nick,zone,playerId)
        public const ushort CMD_G2CS_GODREGION_REQUEST_GRAYER_ARGEE_REFUES_ALL = 9244; // G->S: 神域主同意/拒绝所有添加灰衣人(nick,zone,playerId,state)
        public const ushort CMD_G2CS_GODREGION_HOST_REQUEST_SETING = 9245;   // G->S: 神域主领取奖励(nick,zone,playerId)
        public const ushort CMD_G2CS_GODREGION_OVER_BLESSING = 9246; // G->S: 众神天赐--竞猜结算(nick,zone,playerId)
        public const ushort CMD_G2CS_GODREGION_GET_SHOW_DATA = 9247; // G->S: 众神天赐--当前排行展示(nick,zone,playerId)
        public const ushort CMD_G2CS_GODREGION_REQUEST_GRAYER_CANCEL = 9248; // G->S:神域主--取消添加或请求添加灰衣人(nick,zone,playerId,state)
        public const ushort CMD_G2CS_GODREGION_SHOW_HOST_REWARD = 9249;      // G->S:神域主--查看统治奖励(nick,zone,playerId)
        public const ushort CMD_G2CS_GODREGION_GET_HOST_REWARD = 9250;       // S->G:神域主奖励(nick,zone,playerId,rewardstate,playerlist)
        public const ushort MSG_CS2G_GODREGION_REFRESH_HOST = 9251;          // S->G:神域主奖励通知(zone,date)
        public const ushort MSG_CS2G_GODREGION_REQUEST = 9252;               // S->G:发起了求见(zone,playerlist)又用

        #endregion

        #region 收费服务器(C) 5001-8000
        /// <summary>
        /// This block appears in the source after the 9xxx block even though its numbers are lower.
        /// It uses 5001-5008, all with a G2C or P2C tag, and 5004 is the block's SERVER_READY id.
        /// </summary>
        public const ushort CMD_G2C_REGISTER_BILL = 5001;    // C->C: 玩家上线，发起订单注册
        public const ushort CMD_G2C_QUERY_BILL = 5002;     // C->C: 查询订单状态
        public const ushort CMD_P2C_NOTIFY_CHARGED = 5003;     // C->C: 送审订单充值到账通知
        public const ushort MSG_G2C_SERVER_READY = 5004;     // C->C: 注册(auth=秘钥)
        public const ushort CMD_G2C_APPLY_REBATE = 5005;     // C->C: 申请返利
        public const ushort CMD_G2C_NOTIFY_CONSUME = 5006;     // C->C: 比价异常，信息不对称
        public const ushort CMD_G2C_NOTIFY_REFUND = 5007;     // C->C: 订单充值到账后再退款
        public const ushort CMD_G2C_NOTIFY_REPAY = 5008;     // C->C: 订单充值时出现异常，补发消息
        #endregion

        #region 角色数据(D) 6001-7000
        /// <summary>
        /// Role-data ids use 6001-6004 of their 6001-7000 range, all as CMD_G2D requests.
        /// </summary>
        public const ushort CMD_G2D_SET_NAME = 6001;     // D->D: 插入角色数据（名称）
        public const ushort CMD_G2D_QUERY_NAME = 6002;     // D->D: 查询角色数据（名称）
        public const ushort CMD_G2D_EXCHANGE_CODE = 6003;     // D->D: 兑换码验证
        public const ushort CMD_G2D_EXCHANGE_CHANNELCODE = 6004;     // D->D: 渠道兑换码验证
        #endregion

        #region 游戏服务器(G) 7001-8000
        /// <summary>
        /// The game-server block holds a main run 7001-7044 plus feature sub-groups starting at
        /// 7101, 7131, 7134, 7140, 7201, 7301, 7321 and 7400. The first free value after the main
        /// run is 7045.
        /// </summary>
        public const ushort CMD_L2G_CREATE_ROLE = 7001;                      // L->G: 创建角色
        public const ushort CMD_L2G_LOGIN_DIST = 7002;                       // L->G: 角色登陆(账台使用)
        public const ushort MSG_A2G_REPLACE_LOGIN = 7003;                   // A->G: 顶号提示
        public const ushort MSG_A2G_ADDICTION_KICKOUT = 7004;                // G->G: 防沉迷踢人消息

        public const ushort CMD_C2G_NOTIFY_CHARGED = 7005;                      // C2G.到账
        public const ushort MSG_L2G_BLOCK_USER = 7006;                   // L->G: 封禁账号/角色
        public const ushort MSG_L2G_BAN_CHAT = 7007;                     // L->G: 禁言角色
        public const ushort MSG_L2G_UNBAN_CHAT = 7008;                   // L->G: 解禁角色

        /// <summary>
        /// BATTLE_CHECK appears twice with different numbers and tags: 7009 here and 8001 in the
        /// 8001-9000 block. The suffix alone does not identify a message.
        /// </summary>
        public const ushort MSG_B2G_BATTLE_CHECK = 7009;								// H->G: 战力加权(actid)
        public const ushort CMD_G2G_QUERY_PALYER = 7010;								// G->G: 查询玩家数量(nick):reg,act,online

        public const ushort MSG_G2G_CROSS_CHAT = 7011;                   // G->G: 走马灯
        /// <summary>
        /// SERVER_READY is spread across several blocks: 1003, 1004, 4009, 5004, 9001 and this
        /// 7012. Each pairs a different pair of processes.
        /// </summary>
        public const ushort MSG_CS2G_SERVER_READY = 7012;                // CS2G.服务器未注册
        /// <summary>
        /// LOAD_FIGURES at 7013 has a twin at 10003 with the same documented payload layout but a
        /// different sender tag.
        /// </summary>
        public const ushort CMD_CS2G_LOAD_FIGURES = 7013;                // CS2G.请求进程内数据 (tag:cnt, tag:cnt...)
        public const ushort MSG_CS2G_LISTEN_FIGURES = 7014;              // CS2G.监听战力 (int:cnt, tag:cnt...)
        public const ushort MSG_CS2G_DIRTY_FIGURES = 7015;               // CS2G.脏玩家数据 (int:id, int:cls, int:tag:cnt...)
        public const ushort MSG_G2G_PLAYER_PUSH = 7016;                  // G2G.玩家推送(nick,code,arg)
        public const ushort CMD_C2G_REQUEST_REWARD = 7017;               // C2G.玩家自领

        /// <summary>
        /// 7018 and 9015 share the LEGION_FIGURES stem and run in opposite directions. Their
        /// numbers are in unrelated blocks.
        /// </summary>
        public const ushort CMD_CS2G_LOAD_LEGION_FIGURES = 7018;         // CS2G.请求军团战力

        public const ushort MSG_G2G_ROLE_MESSAGE = 7019;                // 各服之间的玩家消息(nick1,message)
        public const ushort MSG_G2G_HORN_ROLE = 7020;                   // 为玩家发送个人喇叭(nick1,nick2,message)
        public const ushort MSG_G2G_HORN_SERVER = 7021;                 // 发送全服喇叭(nick1,message)
        public const ushort MSG_G2G_LOG_RECORD = 7022;                  // 日志播放(nick,list)
        public const ushort MSG_G2G_ROLE_NOTICE = 7023;                 // 玩家跨服推送(nick,message)
        public const ushort MSG_G2G_ROLE_CONFIRM = 7024;                // 玩家跨服推送确认(nick/or机器人,message)
        public const ushort MSG_G2G_ROLE_OPTION = 7025;                 // 玩家跨服玩家队伍信息(loginnick,queryNick)
        
        /// <summary>
        /// The three cross-server role queries at 7026-7028 are CMD ids with the same
        /// (player:int,query:int) arguments. They differ only in the data each one returns.
        /// </summary>
        public const ushort CMD_G2G_ROLE_TEAM = 7026;                  // 玩家跨服查询队伍详细数据(player:int,query:int)
        public const ushort CMD_G2G_ROLE_TEAM_POWER = 7027;            // 玩家跨服查询玩家的rolesPower(player:int,query:int)
        public const ushort CMD_G2G_ROLE_ATTRIB = 7028;                // 玩家跨服查询玩家部分自定义key对应的value(player:int,query:int)
       
        public const ushort MSG_CS2G_LEGION_LOG_RECORD = 7029;                  // 军团日志(nick,list)
        public const ushort MSG_G2G_CROSS_BULLET_CHAT = 7030;     		 // 跨服弹幕消息推送(nick,message)
        public const ushort MSG_G2G_CROSS_BULLET_BROADCAST = 7031;     	 // 跨服弹幕房间弹幕广播
        public const ushort MSG_G2G_CLEAR_LOG_RECORD = 7032;             // 跨服日志播放 关闭界面清空队列
        
        public const ushort MSG_G2G_SEND_MAIL = 7033;    	            // 发送系统邮件
        public const ushort CMD_G2G_QUERY_BATTLE_LOG = 7034;             // 查询战斗报告

        /// <summary>
        /// WORLD_LOAD_DATA exists both as this CS2G push at 7035 and as the G2CS push at 9021, with
        /// opposite direction tags.
        /// </summary>
        public const ushort MSG_CS2G_WORLD_LOAD_DATA = 7035;             // CS2G: 世界数据加载(int:cls,int:cnt,int:size,str:data...)
        public const ushort MSG_CS2G_WORLD_SYNC_DATA = 7036;             // CS2G: 世界数据同步(int:cls,int:id,int:size,str:data)
        /// <summary>
        /// The CS2G rank ids at 7037-7041 have AS2G counterparts at 10018-10021 whose documented
        /// argument lists differ. For example, 7037 lists (cls,key,id) while 10020 lists
        /// (id,idx,key).
        /// </summary>
        public const ushort CMD_CS2G_RANK_INSERT = 7037;                 // CS2G: 插入排行榜数据(str:cls,str:key,str:id)
        public const ushort CMD_CS2G_RANK_BATCH_INSERT = 7038;           // CS2G: 批量插入排行榜(str:cls,int:num,{str:key,str:id,...})
        public const ushort CMD_CS2G_RANK_BALANCE = 7039;                // CS2G: 排行榜结算(str:clazz,str:key,long:date,int:end)
        public const ushort CMD_CS2G_RANK_BALANCE_DIST = 7040;           // CS2G: 分发排行榜结算(str:clazz,str:key,long:date,int:end,int:rank,int:arg)
        /// <summary>
        /// GET_RAW appears three times: 7041 here, 9025 in the 9001 block and 10024 in the 10001
        /// block.
        /// </summary>
        public const ushort CMD_CS2G_RANK_GET_RAW = 7041;                // CS2G: 取回原始排行数据(clazz,date,id)
        public const ushort CMD_CS2G_DIST_OPEN_TIME = 7042;              // S2G: 分发开服时间(zone,date)

        public const ushort CMD_CS2G_PUSHNOTIFICATION = 7043;           // CS2G:谷歌
        public const ushort CMD_CS2G_REFRESH_LATEST_FIGURES = 7044;      // CS2G.trigger refresh latest figures for a player (int:id, int:cls)

        // ### 好友
        public const ushort CMD_G2G_FRIEND_APPLY = 7101;            // G2G，好友申请
        /// <summary>
        /// Friend ids run without gaps from 7101 to 7106, and all are CMD_G2G, so each is sent
        /// between game processes.
        /// </summary>
        public const ushort CMD_G2G_FRIEND_BIND = 7102;             // G2G，建立好友关系
        public const ushort CMD_G2G_FRIEND_UNBIND = 7103;           // G2G，解除好友关系
        public const ushort CMD_G2G_FRIEND_POINT = 7104;            // G2G，赠送好友印记
        public const ushort CMD_G2G_FRIEND_DUEL = 7105;             // G2G，切磋
        public const ushort CMD_G2G_FRIEND_CHAT = 7106;             // G2G，手势和表情

        // 我要上主页
        public const ushort CMD_CS2G_THEME_RANK_BALANCE = 7131;     // CS2G: 结算
        // 阵营对抗赛
        public const ushort MSG_CS2G_THEME_BOSS_SYNC = 7134;        // CS2G: 结算loser
        

        // 周年庆转盘
        public const ushort CMD_CS2G_ANNIVERSARY_GAME_CAMP_BONUS = 7140;    // 派发天界/魔界奖励(nick,coins,camp)
        /// <summary>
        /// The anniversary stems are split across blocks: the CS2G dividend and bonus ids are
        /// 7140-7141, while the G2CS join, score and balance ids are 12030-12034.
        /// </summary>
        public const ushort CMD_CS2G_ANNIVERSARY_CAKE_DIVIDEND = 7141;      // 蛋糕瓜分奖励(nick,coins)

        // 军团
        public const ushort CMD_G2G_LEGION_SEARCH = 7201;           // G2G.军团查询
        /// <summary>
        /// Legion ids run without gaps from 7201 to 7237. Most are CMD_G2G; the MSG exceptions are
        /// 7204-7207, 7231 and 7232.
        /// </summary>
        public const ushort CMD_G2G_LEGION_VIEW = 7202;             // G2G.军团详情
        public const ushort CMD_G2G_LEGION_LOAD_REPLICA = 7203;     // G2G.加载副本
        public const ushort MSG_G2G_LEGION_SYNC_REPLICA = 7204;     // G2G.同步战力
        public const ushort MSG_G2G_LEGION_REMOVE_REPLICA = 7205;   // G2G.移除副本
        public const ushort MSG_G2G_LEGION_SYNC_MASTER = 7206;      // G2G.同步军团数据
        public const ushort MSG_G2G_LEGION_REMOVE_APPLICANT = 7207; // G2G.移除申请人
        public const ushort CMD_G2G_LEGION_APPLY_JOIN = 7208;       // G2G.申请加入
        public const ushort CMD_G2G_LEGION_AGREE_JOIN = 7209;       // G2G.同意入团
        public const ushort CMD_G2G_LEGION_REJECT_JOIN = 7210;      // G2G.拒绝入团
        public const ushort CMD_G2G_LEGION_JOIN = 7211;             // G2G.加入军团
        public const ushort CMD_G2G_LEGION_QUIT = 7212;             // G2G.离开军团
        public const ushort CMD_G2G_LEGION_KICKOUT = 7213;          // G2G.提出军团
        public const ushort CMD_G2G_LEGION_RENAME = 7214;           // G2G.改名
        public const ushort CMD_G2G_LEGION_SET_ICON = 7215;         // G2G.设置军团图标
        public const ushort CMD_G2G_LEGION_SET_POST = 7216;         // G2G.设置职位
        public const ushort CMD_G2G_LEGION_TRANSFER = 7217;         // G2G.转让团长
        public const ushort CMD_G2G_LEGION_IMPEACH = 7218;          // G2G.弹劾
        public const ushort CMD_G2G_LEGION_SET_NOTICE = 7219;       // G2G.设置军团公告
        public const ushort CMD_G2G_LEGION_SEND_SLOGAN = 7220;      // G2G.扩散宣言消息
        public const ushort CMD_G2G_LEGION_SET_SETTINGS = 7221;     // G2G.设置军团参数
        public const ushort CMD_G2G_LEGION_QUERY_RECORD = 7222;     // G2G.查询军团记录
        public const ushort CMD_G2G_LEGION_DONATE = 7223;           // G2G.捐赠军团
        public const ushort CMD_G2G_LEGION_ACTIVE = 7224;           // G2G.军团活跃
        public const ushort CMD_G2G_LEGION_BOSS_BALANCE = 7225;     // G2G.军团boss结算
        public const ushort CMD_G2G_LEGION_BOSS_RANKS = 7226;       // G2G.军团boss排行榜
        public const ushort CMD_G2G_LEGION_ADD_AID = 7227;          // G2G.
        public const ushort CMD_G2G_LEGION_AID_PROGRESS = 7228;     // G2G.
        public const ushort CMD_G2G_LEGION_AID_REWARD = 7229;       // G2G.
        public const ushort CMD_G2G_LEGION_WAR_GET_BOX = 7230;      // G2G.军团战宝箱奖励
        public const ushort MSG_G2G_LEGION_BROADCAST = 7231;                    // 军团广播信息
        public const ushort MSG_G2G_LEGION_CHAT = 7232;             // 玩家跨服推送,仅自己人才能看到
        public const ushort CMD_G2G_LEGION_SYNC_CHAT = 7233;             // 玩家跨服推送,仅自己人才能看到
        /// <summary>
        /// 7234 carries a ZONELEGIONCUP name inside the legion run, while the rest of that cup's
        /// ids live at 13701-13716.
        /// </summary>
        public const ushort CMD_G2G_ZONELEGIONCUP_SET_TEAM_LIST = 7234;             // 跨服军团杯-发布队伍列表
        public const ushort CMD_G2G_LEGION_REDPACKET_SEND = 7235;             // 军团红包.发送军团红包
        public const ushort CMD_G2G_LEGION_REDPACKET_GET = 7236;           	 // 军团红包.领取军团红包
        public const ushort CMD_G2G_LEGION_DAILYSHOP_BARGAIN = 7237;           // 军团活动.讨价还价

        // ### 区服军团战
        public const ushort CMD_CS2G_ZONE_LEGIONWAR_MATCH = 7301;           //CS2G.军团匹配 (id)
        /// <summary>
        /// The zone legion war uses two sub-groups in opposite directions: CS2G ids at 7301-7308
        /// and G2CS ids at 7321-7326. Each group ends with its own RESET, at 7308 and 7326.
        /// </summary>
        public const ushort CMD_CS2G_ZONE_LEGIONWAR_MATCH_TEAM = 7302;      //CS2G.军团匹配队伍(id,plist)
        public const ushort CMD_CS2G_ZONE_LEGIONWAR_BALANCE = 7303;         //CS2G.军团战结算(lgid:battleno:result)
        public const ushort CMD_CS2G_ZONE_LEGIONWAR_WEEK_BALANCE = 7304;    //CS2G.军团周排行结算
        public const ushort CMD_CS2G_ZONE_LEGIONWAR_BATTLE_BALANCE = 7305;  //CS2G.军团段位结算(lgid:battleno:result)
        public const ushort MSG_CS2G_ZONE_LEGIONWAR_BATTLE_DEFEND = 7306;   //CS2G.军团段位防守结算(lgid:battleno:result)
        public const ushort MSG_CS2G_ZONE_LEGIONWAR_TEAM_SCORE = 7307;      //CS2G.队伍得分
        public const ushort MSG_CS2G_ZONE_LEGIONWAR_RESET = 7308;           //CS2G.重置

        // ### 祈愿世界军团战,军团类型,活动类型,id活动ID
        public const ushort CMD_G2CS_ZONE_LEGIONWAR_GET_BATTLE_LIST_ZONE = 7321;
        public const ushort CMD_G2CS_ZONE_LEGIONWAR_BATTLE_BALANCE = 7322;
        public const ushort CMD_G2CS_ZONE_LEGIONWAR_GET_ENEMY_POINTS = 7323;
        public const ushort CMD_G2CS_ZONE_LEGIONWAR_BATTLE_CHECK = 7324;
        public const ushort MSG_G2CS_ZONE_LEGIONWAR_BATTLE_ERROR = 7325;
        public const ushort MSG_G2CS_ZONE_LEGIONWAR_RESET = 7326;

        // ### 巅峰对决(wildroar)
        public const ushort CMD_G2CS_ZONE_WILDROAR_JOIN = 7400;           // G2CS.报名
        public const ushort CMD_G2CS_WILDROAR_GAME_DATA = 7401;           // G2CS.采集数据
        public const ushort CMD_G2CS_WILDROAR_USE_ITEM = 7402;            // G2CS.使用道具
        public const ushort CMD_G2CS_WILDROAR_RESET = 7403;               // G2CS.重置
        public const ushort MSG_CS2G_WILDROAR_CLIENT = 7406;              // CS2G.推送神力结晶
        public const ushort CMD_G2CS_ZONE_WILDROAR_EXIT = 7407;           // G2CS.退出
        public const ushort CMD_CS2G_WILDROAR_JOIN_ALL = 7409;            // CS2G.全部报名(id:ulv)
        public const ushort CMD_CS2G_WILDROAR_INHERIT = 7410;             // CS2G.英雄传承(from,to)
        /// <summary>
        /// SET_JOIN_DATE exists as the G2G id 7411 and as the CS2G id 7413 in the same group, so
        /// the two directions have distinct numbers.
        /// </summary>
        public const ushort CMD_G2G_WILDROAR_SET_JOIN_DATE = 7411;        // G2G.设置报名日期数据(list,date)
        public const ushort CMD_G2G_WILDROAR_SET_EXIT_DATE = 7412;        // G2G.清理退出日期数据(nick,list,date)
        public const ushort MSG_CS2G_WILDROAR_SET_JOIN_DATE = 7413;       // CS2G.不符合活动条件，清理报名日期(list,date)
        public const ushort MSG_CS2G_WILD_ROAR_ITEM_LOG = 7415;           // CS2G.缠绕之力结算道具日志(start,time,cnt) 

        #endregion

        #region 账号服务器(A) 10001-11000
        // HOTFIX.BEGIN
        public const ushort CMD_AS2AS_LOAD_FIGURES = 10001;                  // A->A: 加载战力(cls,fun,id)
        /// <summary>
        /// The ids between the HOTFIX markers run without gaps from 10001 to 10029.
        /// </summary>
        public const ushort MSG_AS2AS_FIGURES_DIRTY = 10002;                 // A->A: 上报战力(cls,fun,id,power)
        public const ushort CMD_AS2G_LOAD_FIGURES = 10003;                   // AS2G.请求进程内数据 (tag:cnt, tag:cnt...)
        public const ushort CMD_G2AS_QUERY_FIGURES = 10004;                 // G->A: 查询区服所有战力(cls,fun,id)
        public const ushort MSG_G2AS_SYNC_FIGURES = 10005;                  // G->A: 同步战力(tag,power)
        /// <summary>
        /// The G2AS rank run at 10006-10017 reuses the G2CS suffixes, but in a different order.
        /// INSERT_BATCH comes right after INSERT here (10007), yet sits at 9018 in the G2CS run, so
        /// positions in the two runs do not line up.
        /// </summary>
        public const ushort CMD_G2AS_RANK_INSERT = 10006;                   // G->A: 插入排行榜数据(key,id,data)
        public const ushort CMD_G2AS_RANK_INSERT_BATCH = 10007;             // G->A: 批量插入排行榜数据(key,list)
        public const ushort CMD_G2AS_RANK_INSERT_BATCH2 = 10008;            // G->A: 批量插入排行榜2(cls,keys,list)
        public const ushort CMD_G2AS_RANK_INCREMENT = 10009;                // G->A: 增加排行榜(key,id,data)
        public const ushort CMD_G2AS_RANK_DELETE = 10010;                   // G->A: 删除排行榜数据(key,id)
        public const ushort CMD_G2AS_RANK_DROP = 10011;                     // G->A: 删除排行榜(key)
        public const ushort CMD_G2AS_RANK_COUNT = 10012;                    // G->A: 获取排行榜数量(key)
        public const ushort CMD_G2AS_RANK_QUERY = 10013;                    // G->A: 查询排行榜数据(key,id)
        public const ushort CMD_G2AS_RANK_QUERY_INDEX = 10014;              // G->A: 查询排名(key,id)
        public const ushort CMD_G2AS_RANK_QUERY_RANGE = 10015;              // G->A: 查询排名范围(name,begin,num)
        public const ushort CMD_G2AS_RANK_QUERY_RANGE_BY_SCORE = 10016;     // G->A: 查询排名范围(name,max,min)
        public const ushort CMD_G2AS_RANK_QUERY_TOP = 10017;                // G->A: 查询前10(key)
        /// <summary>
        /// 10018-10021 are the AS2G rank ids. Their documented argument lists are longer than those
        /// of the CS2G equivalents at 7039-7040 and 7037-7038.
        /// </summary>
        public const ushort CMD_AS2G_RANK_BALANCE = 10018;                  // A->G: 排行榜结算(str:cls,str:key,long:date,int:rank,str:id,str:json,int:flags)
        public const ushort CMD_AS2G_RANK_BALANCE_DIST = 10019;             // A->G: 排行榜分发(str:cls,str:key,long:date,int:rank,str:id,str:json,int:icon,int:level,str:title,str:guild,int:job,int:sex,int:time,int:flags)
        public const ushort CMD_AS2G_RANK_INSERT = 10020;                   // A->G: 插入排行榜(int:id,int:idx,str:key)
        public const ushort CMD_AS2G_RANK_BATCH_INSERT = 10021;             // A->G: 批量插入排行榜(int:cnt)|str:cls,str:key,str:id)|...)
        /// <summary>
        /// TRUNCATE, INSERT_RAW, GET_RAW and QUERY_AROUND at 10022-10025 are exactly 999 above
        /// their G2CS twins at 9023-9026.
        /// </summary>
        public const ushort CMD_G2AS_RANK_TRUNCATE = 10022;                 // G->A: 截断排行榜(key,max)
        public const ushort CMD_G2AS_RANK_INSERT_RAW = 10023;               // G->A: 插入原始 JSON(key,id,raw)
        public const ushort CMD_G2AS_RANK_GET_RAW = 10024;                  // G->A: 取回原始 JSON(key,id)
        public const ushort CMD_G2AS_RANK_QUERY_AROUND = 10025;             // G->A: 查询自己+前一名(key,id)
        public const ushort CMD_AS2G_PUSHNOTIFACTION = 10026;              // A2G:谷歌
        /// <summary>
        /// The three REFRESH_LATEST_FIGURES ids at 10027-10029 carry AS2AS, AS2G and G2AS tags. The
        /// same suffix also appears at 9028 and 7044.
        /// </summary>
        public const ushort CMD_AS2AS_REFRESH_LATEST_FIGURES = 10027;        // AS2AS.trigger refresh latest figures for a player (int:id, int:cls)
        public const ushort CMD_AS2G_REFRESH_LATEST_FIGURES = 10028;         // AS2G.notify player refresh latest figures (str:nick)
        public const ushort CMD_G2AS_REFRESH_LATEST_FIGURES = 10029;         // G2AS.forward refresh latest figures request
        // HOTFIX.END

        // 士魂竞技场_对手区
        public const ushort G2AS_AREA_TRAIN_JOIN = 10101;                        //加入区服对手
        /// <summary>
        /// The training ids at 10101-10116 carry neither a CMD nor a MSG prefix, so their request
        /// or push nature cannot be read from the name.
        /// </summary>
        public const ushort G2AS_AREA_TRAIN_VIEW_ROOM = 10102;                   //查看区服房间
        public const ushort G2AS_AREA_TRAIN_START_SENIOR = 10103;                //开始猜拳(高手)
        public const ushort G2AS_AREA_TRAIN_START_NORMAL = 10104;                //开始猜拳(一般)
        public const ushort G2AS_AREA_TRAIN_STOP = 10105;                        //退出对手区房间
        public const ushort G2AS_AREA_TRAIN_VIEW_PLAYER = 10106;                 //查看玩家简要数据
        public const ushort G2AS_AREA_TRAIN_LOAD_OPPONENT = 10107;               //刷新列表
        public const ushort G2AS_AREA_TRAIN_START_BATTLE = 10108;                //发起挑战
        public const ushort G2AS_AREA_TRAIN_BATTLE_OVER = 10109;                 //战斗结算
        public const ushort G2AS_AREA_TRAIN_REMOVE_BATTLE = 10110;               //清除战报(战斗中战报不允许清除,需要特殊处理)
        public const ushort G2AS_AREA_TRAIN_VIEW_CAMPS = 10111;                  //查询商阵
        public const ushort G2AS_AREA_TRAIN_TRANSFER_CAMP = 10112;               //转换到某个商阵
        public const ushort G2AS_AREA_TRAIN_FIND_EMPTY = 10113;                  //寻找空位
        public const ushort G2AS_AREA_TRAIN_FIND_ENEMY = 10114;                  //寻找敌人
        public const ushort G2AS_AREA_TRAIN_FIND_SNATCH = 10115;                 //寻找争夺
        public const ushort G2AS_AREA_TRAIN_ATK_ROBOT = 10116;                   //挑战机器人
        // 战神之陨
        public const ushort G2AS_AREA_GODFALL_JOIN = 10201;                      //战神之陨-加入

        // 幸运码
        public const ushort CMD_G2AS_AREA_LUCKY_CODE_EXCHANGE = 10301;          // G->A: 兑换
        /// <summary>
        /// The lucky-code suffixes EXCHANGE, DISPLAY and BOARD appear here at 10301-10303 and again
        /// in the same order at 12040-12042 under a G2CS_ZONE tag.
        /// </summary>
        public const ushort CMD_G2AS_AREA_LUCKY_CODE_DISPLAY = 10302;           // G->A: 公告
        public const ushort CMD_G2AS_AREA_LUCKY_CODE_BOARD = 10303;             // G->A: 展示
        // 诸神战争
        public const ushort G2AS_AREA_CAMPWAR_QUERY_ENTRY = 10501;
        /// <summary>
        /// Campwar G2AS ids run from 10501 to 10534, and 10522 is unassigned here. None of them has
        /// a CMD or MSG prefix.
        /// </summary>
        public const ushort G2AS_AREA_CAMPWAR_JOIN = 10502;
        public const ushort G2AS_AREA_CAMPWAR_ELECTION_APPLY = 10503;
        public const ushort G2AS_AREA_CAMPWAR_SET_CANDIDATE_TEXT = 10504;
        public const ushort G2AS_AREA_CAMPWAR_QUERY_CANDIDATES = 10505;
        public const ushort G2AS_AREA_CAMPWAR_VOTE = 10506;
        public const ushort G2AS_AREA_CAMPWAR_QUERY_MAP = 10507;
        public const ushort G2AS_AREA_CAMPWAR_QUERY_CITY = 10508;
        public const ushort G2AS_AREA_CAMPWAR_ATTACK = 10509;
        public const ushort G2AS_AREA_CAMPWAR_MOVE_OR_GARRISON = 10510;
        public const ushort G2AS_AREA_CAMPWAR_QUERY_FACTION_HALL = 10511;
        public const ushort G2AS_AREA_CAMPWAR_SET_DISPATCH_OPTIONS = 10512;
        public const ushort G2AS_AREA_CAMPWAR_QUERY_DISPATCH_LIST = 10513;
        public const ushort G2AS_AREA_CAMPWAR_DISPATCH = 10514;
        public const ushort G2AS_AREA_CAMPWAR_QUERY_INCOME = 10515;
        public const ushort G2AS_AREA_CAMPWAR_CLAIM_INCOME = 10516;
        public const ushort G2AS_AREA_CAMPWAR_SET_FOCUS_TARGETS = 10517;
        public const ushort G2AS_AREA_CAMPWAR_SET_MEMBER_POST = 10518;
        public const ushort G2AS_AREA_CAMPWAR_SET_FACTION_ANNOUNCEMENT = 10519;
        public const ushort G2AS_AREA_CAMPWAR_QUERY_PUBLICITY = 10520;
        public const ushort G2AS_AREA_CAMPWAR_ADD_TOKEN = 10521;
        public const ushort G2AS_AREA_CAMPWAR_IMPEACH = 10523;
        public const ushort G2AS_AREA_CAMPWAR_QUERY_FACTION_NEWS = 10524;
        public const ushort G2AS_AREA_CAMPWAR_QUERY_FACTION_ORDERS = 10525;
        public const ushort G2AS_AREA_CAMPWAR_PUBLISH_FACTION_ORDER = 10526;
        public const ushort G2AS_AREA_CAMPWAR_CHAT = 10527;
        public const ushort G2AS_AREA_CAMPWAR_QUERY_AUCTION = 10528;          // 诸神战争-拍卖行-查询拍卖品
        public const ushort G2AS_AREA_CAMPWAR_AUCTION_COMMIT_BID = 10529;    // 诸神战争-拍卖行-出价
        public const ushort G2AS_AREA_CAMPWAR_SET_AUCTION_WATCH = 10530;     // 诸神战争-拍卖行-设置关注
        public const ushort G2AS_AREA_CAMPWAR_QUERY_AUCTION_RECORDS = 10531; // 诸神战争-拍卖行-查询拍卖记录
        public const ushort G2AS_AREA_CAMPWAR_CLAIM_AUCTION_REFUND = 10532;  // 诸神战争-拍卖行-领取拍卖失败的退款
        public const ushort G2AS_AREA_CAMPWAR_CLAIM_AUCTION_DIVIDEND = 10533;// 诸神战争-拍卖行-领取全服分红
        public const ushort G2AS_AREA_CAMPWAR_RECALL_CITY = 10534; //诸神战争-军团一键回城
        /// <summary>
        /// The AS2G campwar ids start at 10551, leaving 10535-10550 unassigned between the two
        /// directions. 10534 is the last G2AS value before that gap.
        /// </summary>
        public const ushort AS2G_AREA_CAMPWAR_LOAD_MEMBER = 10551;
        public const ushort AS2G_AREA_CAMPWAR_FACTION_ASSIGNED = 10552;
        public const ushort AS2G_AREA_CAMPWAR_FACTION_RANK_REWARD = 10553;   // 诸神战争-阵营排名奖励
        public const ushort AS2G_AREA_CAMPWAR_PUSH = 10554;
        public const ushort AS2G_AREA_CAMPWAR_MEMBER_ACTION_RESULT = 10555;
        public const ushort AS2G_AREA_CAMPWAR_CHAT = 10556;
        public const ushort AS2G_AREA_CAMPWAR_CLEAR_CHAT = 10557;
        public const ushort AS2G_AREA_CAMPWAR_AUCTION_DELIVERY = 10558;      // 诸神战争-拍卖行-拍品发放通知
        #endregion

        //## 点金挑战
        #region 点金挑战 12001-13000
        public const ushort CMD_G2CS_THEME_RALLYMATCH_ROLES = 12001;   // 玩家角色数据(nick:plv:power:rolesPower${..}${job,power}):
        /// <summary>
        /// Point-gold challenge ids use 12001-12005 of their 12001-13000 range, all as CMD_G2CS.
        /// </summary>
        public const ushort CMD_G2CS_THEME_RALLYMATCH_ROLE = 12002;    // 玩家角色数据(玩家ID,rolesPower:非byte字符串:firstRole,firstRoleLv;secondRole....)
        public const ushort CMD_G2CS_THEME_RALLYMATCH_REPLACE = 12003; // 修改阵容(玩家ID,rolesPower:非byte字符串:firstRole,firstRoleLv;secondRole....)
        public const ushort CMD_G2CS_THEME_RALLYMATCH_RANK = 12004;    // 同应用大乱斗排行数据(nick,cnt,{}):
        public const ushort CMD_G2CS_THEME_RALLYMATCH_MODEL = 12005;   // 点金挑战赛-查询阵容(nick)
        #endregion

        // 世界三国
        // ### 阵营对抗赛
        public const ushort MSG_G2CS_THEME_BOSS_SYNC_REMOTE = 12010;  // 区服同步猜拳
        /// <summary>
        /// The camp-battle ids 12010-12011 sit outside any region. The CS2G THEME_BOSS_SYNC push
        /// for the same feature is 7134, in the game-server block.
        /// </summary>
        public const ushort CMD_G2CS_THEME_BOSS_SYNC_DAMAGE = 12011;  // 请求单笔积分

        #region 王者时刻
        /// <summary>
        /// The three ranking ids run without gaps from 12020 to 12022.
        /// </summary>
        public const ushort CMD_G2CS_THEME_VOIDCLASH_SCORE = 12020;  //王者时刻_刷新排行积分 
        public const ushort CMD_G2CS_THEME_VOIDCLASH_QUERY_RANK = 12021; //王者时刻_请求排行榜数据
        public const ushort CMD_G2CS_THEME_VOIDCLASH_QUERY_SCORE = 12022; //王者时刻_请求积分排行榜数据
        #endregion

        // 周年庆转盘
        public const ushort CMD_G2CS_ANNIVERSARY_GAME_JOIN = 12030;            // 报名阵营(json:camp)
        /// <summary>
        /// The G2CS anniversary ids run from 12030 to 12034; 12033 and 12034 are MSG, the rest CMD.
        /// </summary>
        public const ushort CMD_G2CS_ANNIVERSARY_GAME_SCORE = 12031;           // 获取积分(json)
        public const ushort CMD_G2CS_ANNIVERSARY_GAME_CAMPS = 12032;           // 获取阵营(json)
        public const ushort MSG_G2CS_ANNIVERSARY_GAME_CAMP_BALANCE = 12033;    // 阵营期奖励结算(data)
        public const ushort MSG_G2CS_ANNIVERSARY_CAKE_DIVIDEND_BALANCE = 12034; // 蛋糕瓜分结算(array)
        

        //幂运码交换
        public const ushort CMD_G2CS_ZONE_LUCKY_CODE_EXCHANGE = 12040;          // G->A: 查看区服幸运码兑换
        /// <summary>
        /// These three ids mirror 10301-10303 in suffix and order.
        /// </summary>
        public const ushort CMD_G2CS_ZONE_LUCKY_CODE_DISPLAY = 12041;           // G->A: 查看区服幸运码公告
        public const ushort CMD_G2CS_ZONE_LUCKY_CODE_BOARD = 12042;             // G->A: 查看区服幸运码展示

        // #### 全服军团杯
        public const ushort MSG_G2CS_ZONELEGIONCUP_SYNC_REMOTE = 13701;          //G->S:全服军团杯同步组队
        /// <summary>
        /// The legion cup ids are 4490 above their ZoneCup counterparts for the first eleven: 9211
        /// maps to 13701 and 9221 maps to 13711.
        /// </summary>
        public const ushort MSG_CS2G_ZONELEGIONCUP_SYNC_REMOTE = 13702;          //S->G:同步组队
        public const ushort CMD_G2CS_ZONELEGIONCUP_VOTE = 13703;                 //G2S.全服军团杯投票
        public const ushort CMD_G2CS_ZONELEGIONCUP_VOTE_LIST = 13704;            //G2S.获取可投票队伍
        public const ushort CMD_G2CS_ZONELEGIONCUP_VOTE_MATCH = 13705;           //G2S.投票记录
        public const ushort CMD_CS2G_ZONELEGIONCUP_VOTE = 13706;                 //GS2.投票结果通知
        public const ushort CMD_G2CS_ZONELEGIONCUP_LOAD_GROUPS = 13707;          //G2S.查询
        public const ushort CMD_G2CS_ZONELEGIONCUP_LOAD_MATCH = 13708;           //G2S.查询
        public const ushort CMD_G2CS_ZONELEGIONCUP_MY_MATCH = 13709;             //G2S.查询
        public const ushort CMD_G2CS_ZONELEGIONCUP_UPDATE_TEAM = 13710;          //G2S.更新队伍
        public const ushort MSG_CS2G_ZONELEGIONCUP_RESET = 13711;                //S2G.重置
        /// <summary>
        /// From 13712 on, the legion cup has its own suffixes. 13715 is unassigned here, so
        /// GET_TEAM sits at 13716.
        /// </summary>
        public const ushort CMD_G2CS_ZONELEGIONCUP_LAST_CHAMPION = 13712;        //G2S.查询上届冠军
        public const ushort CMD_CS2G_ZONELEGIONCUP_GET_TEAM_LIST = 13713;        //S2G.查询组队列表
        public const ushort CMD_CS2G_ZONELEGIONCUP_SEASON_BALANCE = 13714;       //S2G.赛季结束结算
        public const ushort CMD_G2CS_ZONELEGIONCUP_GET_TEAM = 13716;             //G2S.查询历届冠军组队成员

        #region 单服主题
        //## 周年庆骰子
        public const ushort CMD_CS2G_ZONE_DICEMAP_MATCH_DATA = 16001;  // CS-Actor通知玩家环境数据(nick,meta)
        /// <summary>
        /// Dice-map ids run without gaps from 16001 to 16005, alternating between CMD and MSG and
        /// between CS2G and G2CS tags.
        /// </summary>
        public const ushort MSG_G2CS_ZONE_DICEMAP_UPDATE_PLAYER = 16002;  // G-Gate改变玩家数据,通知Actor(nick,index,level)
        public const ushort CMD_G2CS_ZONE_DICEMAP_GET_MATCH = 16003;  // G-Gate替玩家转发成就数据(nick)
        public const ushort CMD_G2CS_ZONE_DICEMAP_SELECT_MATCH = 16004;  // G-Gate替玩家执骰子数据(nick,ssid)
        public const ushort MSG_G2CS_ZONE_DICEMAP_FINISH_MATCH = 16005;  // G-Gate替玩家最终数据(nick,retsult,index,level)

        // 点金抢红包
        public const ushort MSG_CS2G_ZONE_RED_PACKET_SYNC = 17001;       // CS-Actor通知玩家服区红包(nick,meta,state,words,([nick,sex,icon,coin]))
        /// <summary>
        /// Red-packet ids use 17001-17005. The CS2G pushes are 17001 and 17005, and the G2CS ids
        /// sit between them.
        /// </summary>
        public const ushort MSG_G2CS_ZONE_RED_PACKET_SEND = 17002;       // G-Gate发送服区红包(name,nick,icon,job,level,camp,sex,asset,coins,words)
        public const ushort CMD_G2CS_ZONE_RED_PACKET_REWARD = 17003;     // G-Gate领取红包(nick)
        public const ushort CMD_G2CS_ZONE_RED_PACKET_GET_LIST = 17004;   // G-Gate查询红包列表(score)
        public const ushort MSG_CS2G_ZONE_RED_PACKET_REMOVE = 17005;   // C2G: 红包过期删除

        // 单服主题 #### 全服每日BOSS(DailyBoss)
        public const ushort MSG_G2CS_ZONE_DAILYBOSS_ADD_DAMAGE = 17103;   // G2CS:玩家掉血(nick)
        // #### 一骑当先(DestinyArena)
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_BATTLE_LIST = 17201;                    // G2S: 获取可战斗玩家列表(nick)
        /// <summary>
        /// Destiny-arena ids run without gaps from 17201 to 17222.
        /// </summary>
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_BATTLE_INFO = 17202;                    // G2S: 战报信息(nick)
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_BATTLE_CHECK = 17203;                    // G2S: 单挑检查是否可打(nick)
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_BATTLE_BALANCE = 17204;                  // G2S: 单挑结算(nick,nick)
        /// <summary>
        /// The cup sub-group at 17205-17215 follows the ZoneCup suffix order and sits 7994 above
        /// it: 9211 maps to 17205 and 9221 maps to 17215.
        /// </summary>
        public const ushort MSG_G2CS_ZONEDESTINYARENACUP_SYNC_REMOTE = 17205;                   // G2CS: 同步对战积分
        public const ushort MSG_CS2G_ZONEDESTINYARENACUP_SYNC_REMOTE = 17206;                   // CS2G: 同步对战积分
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_CUP_VOTE = 17207;           // G2CS: 投票服务器请求(targetNick)
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_CUP_VOTE_LIST = 17208;      // G2CS: 投票服务器列表(无)
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_CUP_VOTE_MATCH = 17209;     // G2CS: 投票服务器查询最近赛程(无)
        public const ushort CMD_CS2G_ZONEDESTINYARENACUP_VOTE = 17210;             // CS2G: 服务器返回投票结果(roleid,ssid,result,move)
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_CUP_LOAD_GROUPS = 17211;    // G2CS: 查询天神异域小组(roleid,ssid,ver,num),返回:比赛列表,如果没有返回[],否则[ssid,0,result,ver,pnick,onick]
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_CUP_LOAD_MATCH = 17212;     // G2CS: 查询整个小组赛程(roleid),返回:比赛列表,如果没有返回[],否则[ssid,nick,result,ver,pnick,onick]
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_CUP_MY_MATCH = 17213;       // G2CS: 查询我的赛程和排名(roleid,cls):更新或插入余下赛程,返回当前组内成绩排名前3,只有支持人员
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_CUP_UPDATE_TEAM = 17214;    // G2CS: 更新我的队伍
        public const ushort MSG_CS2G_ZONEDESTINYARENACUP_RESET = 17215;            // CS2G: 通知重置全部人的战队数据
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_CUP_RANK = 17216;           // G2CS: 查询全区排名(nick)
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_SWEEP = 17217;              // G2CS: 查询扫荡奖励(nick)
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_RANK = 17218;               // G2CS: 查询一骑当先天梯排行榜
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_SEASON_VOTE_LIST = 17219;   // G2CS: 查询一骑当先赛季投票
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_CUP_TOP3 = 17220;           // G2CS: 查询当季扫荡前3
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_GET_PLAYER_INFO = 17221;           // G2CS: 获取玩家匹配信息
        public const ushort CMD_G2CS_ZONE_DESTINYARENA_BALANCE_TOP = 17222;
        
        // #### 战术演习(TacticalTrial)
        public const ushort CMD_G2CS_TACTICAL_TRIAL_INFO = 17301;          // G2S: 获取玩家信息(nick,nip)
        /// <summary>
        /// Tactical-trial ids lie between 17301 and 17309, and 17304 is unassigned here.
        /// </summary>
        public const ushort CMD_G2CS_TACTICAL_TRIAL_MATCH = 17302;         // G2S: 匹配(nick,nip,level,group,op)
        public const ushort CMD_G2CS_TACTICAL_TRIAL_LIST = 17303;          // G2S: 获取匹配列表(level,nick)
        public const ushort CMD_G2CS_TACTICAL_TRIAL_DAILY = 17305;         // G2S: 每日任务(nick)
        public const ushort CMD_G2CS_TACTICAL_TRIAL_TARGET = 17306;        // G2S: 领取每日目标(nick,tid,hard,diffi)
        public const ushort CMD_G2CS_TACTICAL_TRIAL_BATTLE = 17307;        // G2S: 战斗检查(nick)
        public const ushort CMD_G2CS_TACTICAL_TRIAL_RESULT = 17308;        // G2S: 战斗结果(nick,sid,result,time)
        public const ushort CMD_G2CS_TACTICAL_TRIAL_CANCEL = 17309;        // G2S: 重置(nick)

        // #### 万灯节
        public const ushort CMD_CS2G_WANDENG_FENCE = 17402;            // CS2G: 灯界(sid,id,status,item,giver)
        /// <summary>
        /// The lantern-festival ids lie between 17402 and 17414; 17401 and 17404 are unassigned
        /// here. The group ends with the two G2G ids 17413 and 17414, after its CS2G and G2CS ids.
        /// </summary>
        public const ushort CMD_CS2G_WANDENG_RANK_MAIL = 17403;        // CS2G: 排名邮件(sid,id)
        public const ushort CMD_G2CS_WANDENG_QUERY = 17405;            // G2CS: 查玩家数据(nick)
        public const ushort CMD_G2CS_WANDENG_RANK = 17406;             // G2CS: 查排行榜(nick,top)
        public const ushort CMD_G2CS_WANDENG_SCORE = 17407;            // G2CS: 加分(nick,score,index)
        public const ushort CMD_G2CS_WANDENG_BOX_BONUS = 17408;        // G2CS: 领取个人积分宝箱(nick,index)
        public const ushort CMD_G2CS_WANDENG_SNAPSHOT = 17409;         // G2CS: 活动期间活动技能(nick)
        public const ushort CMD_G2CS_WANDENG_MEMBER = 17410;           // G2CS: 保存成员(nick,jobs)
        public const ushort CMD_G2CS_WANDENG_GUARD_WIN = 17411;        // G2CS: 守灯成功(nick,jobs)
        public const ushort CMD_G2CS_WANDENG_FENCE_ACK = 17412;        // G2CS: 护灯(nick,jobs)
        public const ushort CMD_G2G_WANDENG_IDENTITY = 17413;          // G2G: 身份认证(sid,nick)
        public const ushort CMD_G2G_WANDENG_CONFIRM = 17414;          // G2G: 护灯确认(nick)
        #endregion
    }
}
