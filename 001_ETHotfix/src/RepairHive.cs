/*
 * Applies one-time data repairs to a Role, each tied to an int key in this class and gated by
 * SerProfile.TrySetFixed(key) before any work is done. Execute is the entry point and calls the
 * repairs in a fixed order, passing each its key. Some of those repairs live here and some in
 * RepairRenmeDor and RepairDorneTra. The repairs touch separate parts of the role, such as shops,
 * teams, skill data, theme progress, records, profit attributes and mail, and share no state
 * beyond the role. The methods are public so other repair classes can reuse them with their own
 * keys.
 */
using ETModel;
using System.Collections.Generic;

namespace ETHotfix
{
    public static class RepairHive
    {
        /// <summary>
        /// Key values must stay distinct within this class, because the key is what TrySetFixed is
        /// asked about; reusing one would tie two repairs to the same marker.
        /// </summary>
        public const int KeyExample = 0;
        public const int ChallengeTeam = 1; // 创建角色的时候, 挑战军团创建失败, 导致这里缺少个空阵容
        public const int FixTeamSkill = 2; // 修复默认技能组数据数据校验
        public const int FixResonance = 3; // 修复因为重复触发的系统通用邮件，导致用户获得多次五星英雄问题
        public const int ResonanceDust = 4; // 关卡掉落了一个道具 该道具通过公共邮件发上去 不会计算关卡掉率 独立处理邮件的玩家无法获得该道具 则那段进度不会获得该道具
        public const int FixGloryJourney = 5; // 修复因为一个错误的随机，导致玩家永久额度多了一倍的领取数目
        public const int FixGloryJourneyShop = 6; // 修复荣耀征途核晶领取数量异常，补发领取数量差异

        public const int RewardBoardMaxPoints = 7; // 奖励看板最大剩余次数等于0
        public const int RefreshZoneCupShop20260211 = 8; // 重刷分流赛商店
        public const int RefreshGodFallShop20260211 = 9; // 重刷神陨商店

        public const int UnitEmblem    = 10; // 补偿圣痕
        public const int UnitEmblem2    = 11; // 补偿圣痕碎片
        public const int UnitEmblem3 = 12; // 补偿金币
        public const int UnitEmblem4 = 13; // 补偿虚空神格钥匙

        public const int RefreshRaceShop20260225 = 14; // 重刷竞技场商店

        public const int RefreshThemeBoss              = 15; // 重置古神挑战血量
        public const int RefreshThemeDamage2           = 16; // 重置荒原之旅伤害
        public const int RefreshRaceShop20260610       = 17; // 重刷2026年6月10号竞技场商店

        public const int RefreshTrialTowerLevel        = 18; // 重刷进塔历史伙伴

        public const int RepairCollectionAndCastleSkillKey = 19; // 修复vip奖励策划配置问题

        public const int RepairDrawScoreReward = 20; //修复积分增益领取数据

        public const int RepairJobTrialBoxKey = 21;//修复心”之试炼的层级箱子奖励 2026年7月21日

        public const int RefreshRaceShop20260723 = 22; // 重刷2026年7月23号竞技场商店

        /// <summary>
        /// Runs every repair in sequence. The race shop refresh appears twice with different keys,
        /// so each call is gated separately and can refresh the shop again.
        /// </summary>
        public static void Execute(Role self)
        {
            self.RepairChallengeTeam(ChallengeTeam);
            self.RepairFixTeamSkill(FixTeamSkill);
            self.RepairResonanceDust(ResonanceDust);
            RepairGloryJourneyShop(self, FixGloryJourneyShop);
            RepairRewardBoardMaxPoints(self, RewardBoardMaxPoints);
            RepairRefreshZoneCupShop(self, RefreshZoneCupShop20260211);
            RepairRefreshGodFallShop(self, RefreshGodFallShop20260211);
            RepairRenmeDor.RepairUnitEmblem(self, UnitEmblem); // 补偿圣痕
            RepairRenmeDor.RepairUnitEmblem2(self, UnitEmblem2); // 补偿圣痕碎片
            RepairRenmeDor.RepairUnitEmblem3(self, UnitEmblem3); // 补偿金币
            RepairRenmeDor.RepairUnitEmblem4(self, UnitEmblem4); // 补偿虚空神格钥匙
            RepairThemeBossDamage(self, RefreshThemeBoss);
            RepairThemeDamage2(self, RefreshThemeDamage2);
            RepairRefreshRaceShop(self, RefreshRaceShop20260610);
            RepairDorneTra.RepairRefreshTrialTowerLevel(self, RefreshTrialTowerLevel);
            RepairRenmeDor.RepairCollectionAndCastleSkill(self, RepairCollectionAndCastleSkillKey); // 修复vip奖励策划配置问题
            RepairDorneTra.RepairDrawScoreRewardMail(self, RepairDrawScoreReward); //修复积分增益领取数据

            // The mail title and body are passed in as literals, so the same RepairDorneTra method
            // can be reused with other text, as RepairNone does.
            RepairDorneTra.RepairJobTrialBox(self, RepairJobTrialBoxKey, "소울의 시련 보상 재지급", "기존 소울의 시련의 층별 상자 보상 기록을 기준으로 미수령 보상을 다시 지급해 드립니다.수령하지 못한 보상은 우편으로 일괄 발송되었으니, 확인 후 수령해 주세요!");//修复心”之试炼的层级箱子奖励 2026年7月21日

            RepairRefreshRaceShop(self, RefreshRaceShop20260723);



        }

        #region
        public static void RepairExample(Role self, int key)
        {
            if (!self.SerProfile.TrySetFixed(key)) return;
        }

        /// <summary>
        /// TrySetFixed is called before the unlock and null checks, so its effect on the key
        /// happens even when the race feature is locked or the shop is missing and nothing gets
        /// refreshed.
        /// </summary>
        public static void RepairRefreshRaceShop(Role self, int key)
        {
            if (!self.SerProfile.TrySetFixed(key)) return;
            // 刷竞技场商店
            if (self.IsUnlock((int)eUnlockType.Race))
            {
                var shop = self.Shops.Get((int)eShopIndex.Race);
                if (shop == null) return;
                shop.RefreshShopGood();
            }
        }

        /// <summary>
        /// Same gating order as RepairRefreshRaceShop, applied to the zone cup shop.
        /// </summary>
        public static void RepairRefreshZoneCupShop(Role self, int key)
        {
            if (!self.SerProfile.TrySetFixed(key)) return;
            // 刷分流赛商店
            if (self.IsUnlock((int)eUnlockType.ZoneCup))
            {
                var shop = self.Shops.Get((int)eShopIndex.ZoneCup);
                if (shop == null) return;
                shop.RefreshShopGood();
            }
        }

        /// <summary>
        /// Same gating order as RepairRefreshRaceShop, applied to the god fall shop.
        /// </summary>
        public static void RepairRefreshGodFallShop(Role self, int key)
        {
            if (!self.SerProfile.TrySetFixed(key)) return;
            // 刷神陨商店
            if (self.IsUnlock((int)eUnlockType.GodFall))
            {
                var shop = self.Shops.Get((int)eShopIndex.GodFall);
                if (shop == null) return;
                shop.RefreshShopGood();
            }
        }

        /// <summary>
        /// Only refreshes the glory journey shop goods; unlike RepairGloryJourneyShop, it does not
        /// replay purchase counts afterwards.
        /// </summary>
        public static void RepairFixGloryJourney(this Role self, int key)
        {
            if (!self.SerProfile.TrySetFixed(key)) return;

            if (!self.IsUnlock((int)eUnlockType.GloryJourney)) return; // 核晶功能未解锁

            PlayShop theShop = self.Shops.Get((int)eShopIndex.GloryJourney);
            if (null == theShop) return;

            theShop.RefreshShopGood();
        }

        public static void RepairFixResonance(this Role self, int key)
        {
            if (!self.SerProfile.TrySetFixed(key)) return;

            if (!self.IsUnlock((int)eUnlockType.Resonance)) return; // 共鸣功能未解锁

            // All three resonance unlock flags are cleared and ResonanceInfo is emptied before
            // DoUnlock, so the unlock is redone from a locked, empty state.
            self.SetUnlock((int)eUnlockType.Resonance, false);
            self.SetUnlock((int)eUnlockType.Resonance2, false);
            self.SetUnlock((int)eUnlockType.Resonance3, false);

            self.ResonanceInfo.Clear(); // 清了重来

            self.DoUnlock((int)eUnlockType.Resonance); // 完成解锁
        }

        public static void RepairChallengeTeam(this Role self, int key)
        {
            if (!self.SerProfile.TrySetFixed(key)) return;

            var team = self.GetTeam(TeamType.CriticalStrikes);
            if (null == team) return;

            // The repair goes on only when the team has a unit at index 201; the loop below then
            // strips indices 101 through 106.
            int iidx = 201;
            var unit = team.GetUnit(iidx);
            if (null == unit) return;

            DData dslots = team.Slots; // 修复其实是覆盖后存盘的
            bool dirty = false;

            // Each unit found at 101..106 is removed from IID2Slot, ID2Unit and the slot data
            // under UnitSlotConfig.KEY(i), then handed to CacheUnits.DownCacheUnit; empty indices
            // are skipped.
            for (int i = 101; i <= 106; i++)
            {
                unit = team.GetUnit(i);
                if (null == unit) continue;

                team.IID2Slot.Remove(unit.IID);
                team.ID2Unit.Remove(unit.UnitId);

                string iKey = UnitSlotConfig.KEY(i);
                dslots.Remove(iKey);

                self.CacheUnits.DownCacheUnit(unit, team.No, true); // 计入化灵池

                dirty = true;
            }

            // Slot data is written back and the slots refreshed only if at least one unit was
            // removed.
            if (dirty)
            {
                team.Slots = dslots;
                team.RefreshSlots(false, false);
            }
        }

        public static void RepairFixTeamSkill(this Role self, int key)
        {
            if (!self.SerProfile.TrySetFixed(key)) return;

            // Both DData containers are replaced outright, so earlier entries are dropped; each
            // ends up with a single entry under key "0" holding the current SkillSlots or
            // CollectionSkills value.
            self.Profile.SkillSlotsData = new DData();
            self.Profile.SkillSlotsData.Set(0.ToString(), self.Profile.SkillSlots);

            self.Profile.CollectionSkillsData = new DData();
            self.Profile.CollectionSkillsData.Set(0.ToString(), self.Profile.CollectionSkills);
        }

        public static void RepairResonanceDust(this Role self, int key)
        {
            if (!self.SerProfile.TrySetFixed(key)) return;

            // level is the total stage count from BattleChapter and BattleLevel; the ResonanceDust
            // record holds the highest config Id already paid out.
            int level = SingleComponent<LevelHelper>.Instance.GetTotalLevelCount(self.Profile.BattleChapter, self.Profile.BattleLevel, true);
            int record = self.GetRecord(RecordExample.ResonanceDust);

            int sum = 0;

            // Relies on Values being ordered by ascending Id and LevelNeed. It skips Ids up to the
            // record, adds and records each reachable tier, and stops at the first tier above
            // level. Example: record 2, level 30, tiers Id 3 (need 20, 5 items), Id 4 (need 25, 5
            // items), Id 5 (need 40). The sum becomes 10, the record becomes 4, and the loop stops
            // at Id 5.
            foreach (var config in ResonanceDustConfigCategory.Instance.Values)
            {
                if (record >= config.Id) continue;

                if (config.LevelNeed <= level)
                {
                    sum = sum + config.ItemNum;
                    self.SetRecord(RecordExample.ResonanceDust, config.Id);
                }

                if (config.LevelNeed > level) break;
            }

            // Mail is posted to self.Guid only when something was owed; with sum 0 only the key
            // check has any effect.
            if (sum > 0)
                MailComponentSystem.Post(Mail.Personal.Create("공명결정 보상",
                     "새롭게 추가된 공명 시스템에 필요한 '공명 결정' 이 메인 스테이지 에서 드롭 되도록 설정 되었습니다. \n지휘관님께서 이미 클리어하신 메인 스테이지 구간에 대하여 해당 진행도에 맞춰 드롭 보상을 보정 지급해드렸습니다.\n우편함에서 확인 부탁드립니다!"
                     ).SetAttach(BonusInfo.Export(new int[] { 1013, sum }), "GM", false).SetType(Mail.eType.None), self.Guid);

        }

        public static void RepairGloryJourneyShop(Role self, int key)
        {
            if (!self.SerProfile.TrySetFixed(key)) return;

            if (!self.IsUnlock((int)eUnlockType.GloryJourney)) return; // 核晶功能未解锁

            PlayShop theShop = self.Shops.Get((int)eShopIndex.GloryJourney);
            if (null == theShop) return;

            // Remaining purchase amounts are captured before RefreshShopGood and replayed after it
            // through CostBuyItem. The first six goods in Values order get Limit / 2 minus the
            // bought count, and the rest get Limit minus it. For example, Limit 10 with 3 bought
            // gives 2 for an early good and 7 for a later one. Integer division makes Limit 9
            // halve to 4. No clamp is applied, and a repeated good Id makes Dictionary.Add throw.
            var goods = theShop.GetGoodsCategory().Values;
            Dictionary<int, int> dValues = new();
            int idx = 0;
            foreach (var good in goods)
            {
                if (idx < 6)
                    dValues.Add(good.Id, good.Limit / 2 - theShop.GetItemCount(good.Id));

                if (idx >= 6)
                    dValues.Add(good.Id, good.Limit - theShop.GetItemCount(good.Id));

                idx++;
            }


            theShop.RefreshShopGood();

            foreach (var item in dValues)
            {
                theShop.CostBuyItem(item.Key, item.Value);
            }
        }

        public static void RepairRewardBoardMaxPoints(Role self, int key)
        {
            if (!self.SerProfile.TrySetFixed(key)) return;

            // The attribute is zeroed first so the loop rebuilds it from config instead of adding
            // onto the old value.
            self.ProfitData.SetAttr("RewardBoardMaxPoints", 0);

            var profit = self.ProfitData;

            // Breaks at the first config whose Id exceeds Charge.Level, so it assumes ascending Id
            // order; every RewardBoardMaxPoints attr from configs up to that level is summed.
            // Example: level 3, with configs 1 to 5 each giving 2, totals 6.
            foreach (var item in AdventureConfigCategory.Instance.Values)
            {
                if (self.Charge.Level < item.Id) break;

                var attrs = item.GetAttrs();
                if (null == attrs || attrs.Count <= 0) continue;

                foreach (var attr in attrs)
                {
                    if (attr.Attr == "RewardBoardMaxPoints")
                        profit.AddAttr(attr.Attr, attr.Value);
                }
            }
        }

        public static void RepairThemeBossDamage(Role self, int key)
        {
            if (!self.SerProfile.TrySetFixed(key)) return;

            int themeId = (int)(eGameType.ThemeBoss);
            var envs = self.GetTheme<ThemeBoss>(themeId);
            // Caps BossDamage at 8,500,000,000, a long literal above int range; a missing theme or
            // a value at or below the cap is left untouched.
            if (null == envs || envs.BossDamage <= 8500000000L) return;
            envs.BossDamage = 8500000000L;
        }

        public static void RepairThemeDamage(Role self, int key)
        {
            if (!self.SerProfile.TrySetFixed(key)) return;
            int themeId = 1135; // 粉碎者的黎明
            // The handler lookup is null-conditional on the ThemeComponent instance, so a missing
            // component or handler ends the repair after the key check; otherwise the current
            // ProgLong2 is resubmitted to the rank with the handler's RankDate.
            var handler = ETModel.SingleComponent<ETModel.ThemeComponent>.Instance?.GetHandler<Theme_Kuroshio>(themeId);
            if (null == handler) return;

            var envs = self.GetTheme<ThemeKuroshio>(themeId);
            if (null == envs) return;
            ETModel.SingleComponent<ETModel.ThemeComponent>.Instance?.TryInsertRank(self, envs, envs.ProgLong2, handler.RankDate);
        }

        /// <summary>
        /// Same steps as RepairThemeDamage, for theme 1124 instead of 1135.
        /// </summary>
        public static void RepairThemeDamage2(Role self, int key)
        {
            if (!self.SerProfile.TrySetFixed(key)) return;
            int themeId = 1124; // 荒原的猎手
            var handler = ETModel.SingleComponent<ETModel.ThemeComponent>.Instance?.GetHandler<Theme_Kuroshio>(themeId);
            if (null == handler) return;

            var envs = self.GetTheme<ThemeKuroshio>(themeId);
            if (null == envs) return;
            ETModel.SingleComponent<ETModel.ThemeComponent>.Instance?.TryInsertRank(self, envs, envs.ProgLong2, handler.RankDate);


        }


        #endregion
    }
}
