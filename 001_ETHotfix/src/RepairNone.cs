/*
 * Runs one-time repairs for a Role using methods from RepairHive, RepairJP, RepairDorneTra and
 * RepairJalleRo, passing this class's own keys. The key, not the method, identifies each repair,
 * so the same method can run several times. The race shop refresh, for example, runs under keys
 * 45, 52 and 53.
 */
using ETModel;

namespace ETHotfix
{
    public static class RepairNone
    {

        public const int KeyExample = 0;

        public const int RefreshHero14004 = 39; // 44号佣兵英雄刷新 丽薇

        public const int RefreshTeam260326 = 40; // 刷佣兵鸠儿羽蔓
        public const int TotalCharge = 41; // 统计充值金额只返回21

        public const int RepairThemeDamage    = 42;// 修补时空洪流扫荡消耗钻石充值的问题

        public const int RepairThemeDamageHive = 43; // 修补洪流排行榜数据
        public const int RepairThemeDamageHive2 = 44; // 修补荒原之旅排行榜数据

        public const int RefreshRaceShop20260610   = 45; // 刷2026年6月10号竞技场商店
        public const int RefreshTrialTowerLevel = 47; // 刷进塔历史信息

        public const int RepairDrawScoreReward = 48; //修复积分增益领取数据

        public const int RepairAnniversaryGameTargetClaim = 49;//轮盘领奖状态修复

        public const int RepairJobTrialBoxKey = 51;//修复召唤之间” 的层级箱子奖励


        public const int RefreshRaceShop20260723 = 52; // 刷2026年7月23号竞技场商店
        public const int RefreshRaceShop20260724 = 53; // 刷2026年7月24号竞技场商店

        public const int RepairActivityExceptionCompensationKey = 54;
        public const int RefreshZoneCupShop20261009 = 55;
        public const int ResetTacticalTrialInfo20261030 = 56;

        /// <summary>
        /// Calls follow ascending key order, and RepairJobTrialBox receives this class's own mail
        /// title and body text.
        /// </summary>
        public static void Execute(Role self)
        {
            RepairDorneTra.RepairHero14004(self, RefreshHero14004); // 44号佣兵英雄刷新 丽薇

            RepairJalleRo.RepairTotalCharge(self, TotalCharge); // 统计充值金额23w-21w=2w
            RepairDorneTra.RepairThemeDamage(self, RepairThemeDamage); //修补时空洪流扫荡消耗钻石充值的问题
            RepairHive.RepairThemeDamage(self, RepairThemeDamageHive); //修补洪流排行榜数据
            RepairHive.RepairThemeDamage2(self, RepairThemeDamageHive2); //修补荒原之旅排行榜数据
            // Each race shop refresh call below uses a different key, so each one is gated and can
            // refresh the shop independently.
            RepairHive.RepairRefreshRaceShop(self, RefreshRaceShop20260610);
            RepairDorneTra.RepairRefreshTrialTowerLevel(self, RefreshTrialTowerLevel);
            RepairDorneTra.RepairDrawScoreRewardMail(self, RepairDrawScoreReward); //修复积分增益领取数据。
            RepairDorneTra.RepairAnniversaryGameTargetClaimStatus(self, RepairAnniversaryGameTargetClaim);//轮盘领奖状态修复
            RepairDorneTra.RepairJobTrialBox(self, RepairJobTrialBoxKey, "英魂大陆奖励补发", "根据历史英魂大陆层级箱子奖励补发，您未领取的奖励已经打包发送，请及时查收！");//修复召唤之间” 的层级箱子奖励
            RepairHive.RepairRefreshRaceShop(self, RefreshRaceShop20260723);
            RepairHive.RepairRefreshRaceShop(self, RefreshRaceShop20260724);
            RepairDorneTra.RepairActivityExceptionCompensation(self, RepairActivityExceptionCompensationKey);
            RepairHive.RepairRefreshZoneCupShop(self, RefreshZoneCupShop20261009); //修复分流赛商店物品
            // Reuses RepairJP's tactical trial reset, which clears TacticalTrialInfo, under this
            // class's key 56.
            RepairJP.RepairTacticalTrialInfoReset(self,ResetTacticalTrialInfo20261030); //修复魂之共鸣历史记录

        }


    }
}
