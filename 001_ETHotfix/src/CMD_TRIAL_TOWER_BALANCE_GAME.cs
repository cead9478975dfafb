/*
 * Settles a trial tower battle in single or full-team mode, chosen by the "s" flag. ProcessCommand
 * first checks that the reported level equals the stored storey. It then copies the cached wave
 * counts and team snapshots from the player's inherited battle into the request, attaches the
 * current team and passes everything to BattleHelper.QueryBattleAuto. If that does not report a
 * failure, the stored battle is dropped and BalanceBattle runs. BalanceBattle advances the storey
 * or best wave, updates rankings, mails first-ten rewards on every fifth storey and pays daily
 * wave rewards as item 1142.
 */
using ETModel;
using System.Linq;

namespace ETHotfix
{
    public class CMD_TRIAL_TOWER_BALANCE_GAME : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 8501;
        }

        /// <summary>
        /// The title is localized once, when the type initializes its static fields. The two
        /// content fields hold only key names, which are localized for each mail with the storey
        /// number as argument.
        /// </summary>
        static string Mail_TrialTowerRankTitle = Mail.Localize(nameof(Mail_TrialTowerRankTitle));
        static string Mail_TrialTowerRankContent = nameof(Mail_TrialTowerRankContent);
        static string Mail_TrialTowerRankContent1 = nameof(Mail_TrialTowerRankContent1);

        public override async ETTask<DData> ProcessCommand(Player player, DData args)
        {
            // 根据玩家数据，获取对应的关卡、波数
            bool isWin = args.QueryBoolean("isWin");
            int level = args.QueryInt("level");
            int wave = args.QueryInt("wave");
            bool isSingle = args.QueryBoolean("s");
            // The level sent must equal the storey currently stored for this mode. Otherwise
            // Battle_NotMatch is returned before anything changes.
            int currLevel = player.TrialTowerInfo.GetStorey(isSingle);
            if (currLevel != level)
            {
                return ResponseUtil.CommonError(nameof(Localize.Battle_NotMatch));
            }
            var storeyConfg = TrialTowerRewardConfigCategory.Instance.GetConfig(isSingle, currLevel);
            if (storeyConfg == null)
            {
                return ResponseUtil.CommonError(nameof(Localize.Data_Error));
            }
            var battleType = isSingle ? BattleType.TrialTowerSingle : BattleType.TrialTowerAll;

            // The player's inherited battle for this mode must exist, since the wave counts and
            // team caches below come from it. Without it the request fails with Data_Error.
            var battleCache= player.GetBattleInherit(battleType);
            if (battleCache == null)
            {
                return ResponseUtil.CommonError(nameof(Localize.Data_Error));
            }
            // These six values come from the stored battle, not from the client, and are placed
            // into args for QueryBattleAuto to read.
            args.Add("PvpEnmeyWave", battleCache.QueryInt("PvpEnmeyWave"));
            args.Add("PvpMyMaxWave", battleCache.QueryInt("PvpMyMaxWave"));
            args.Add("PvpMyWave", battleCache.QueryInt("PvpMyWave"));
            args.Add("teamcache", battleCache.QueryData("teamcache"));
            args.Add("eteamcache", battleCache.QueryData("eteamcache"));
            args.Add("Shape", battleCache.QueryInt("Shape"));

            switch (battleType)
            {
                case BattleType.TrialTowerSingle:
                    var team = player.GetBattleTeam(battleType);
                    // Single mode rebuilds the team from the cached PvpMyWave and Shape values.
                    // Full-team mode uses the stored team unchanged.
                    team = TrialTowerExtension.GetTrialTowerSingleTeamDb(team, args.QueryInt("PvpMyWave"), args.QueryInt("Shape"));
                    args.Set("team", team);
                    break;
                case BattleType.TrialTowerAll:
                    DData data = player.GetBattleTeam(battleType);
                    args.Set("team", data);
                    break;
            }
            DData result = await BattleHelper.QueryBattleAuto(battleType, player, args);
            // A null result counts as success and settlement continues. Only a non-null result
            // that ErrType does not count as success is returned to the client as it is.
            if (result != null && !ErrType.IsSuccess(result))
            {
                return result;
            }
            // The stored battle and this mode's hook battle list are cleared before BalanceBattle
            // runs, even if BalanceBattle then returns an error.
            player.RemoveBattle(battleType);
            player.HookBattles.Get((int)battleType)?.Clear();
            return await BalanceBattle(player, isWin, battleType, wave, level);
        }
        /// <summary>
        /// Applies a settled result to the player's trial tower record. It returns a DData holding
        /// "bonus" only when daily wave rewards were paid. maxWave is read before any SetLevel
        /// call, so later checks compare against the best wave stored before this battle.
        /// </summary>
        public static async ETTask<DData> BalanceBattle(Player player, bool isWin, BattleType type, int wave, int level)
        {
            var isSingle = type == BattleType.TrialTowerSingle;
            int maxWave = player.TrialTowerInfo.GetWave(isSingle);
            int newStorey = player.TrialTowerInfo.GetStorey(isSingle);
            if (newStorey != level)
            {
                return ResponseUtil.CommonError(nameof(Localize.Battle_NotMatch));
            }
            // Rank board 25 holds single-mode progress and 26 holds full-team progress. The same
            // ID keys the per-storey first-clear lists below.
            var rankId = isSingle ? 25 : 26;
            var storeyConfg = TrialTowerRewardConfigCategory.Instance.GetConfig(isSingle, newStorey);
            if (storeyConfg == null)
            {
                return ResponseUtil.CommonError(nameof(Localize.Data_Error));
            }
            // The count of daily reward entries on the storey sets the valid wave range. With 10
            // entries, wave may be 0 through 10 and 11 is rejected.
            int waveCount = storeyConfg.DaliyRewardNum.Count();
            if (wave < 0 || wave > waveCount)
            {
                return ResponseUtil.CommonError(nameof(Localize.Data_Error));
            }
            bool resetDaliy = false;
            if (isWin)
            {
                // A win counts the fought wave as cleared, so the daily loop below pays one more
                // index. Winning at wave 3 pays indexes 0 to 3.
                wave += 1;
                // 更新波次，刷新天梯
                var nextStoreyConfig = TrialTowerRewardConfigCategory.Instance.GetConfig(isSingle, newStorey + 1);
                if (nextStoreyConfig == null)
                {
                    //12 配置 12波 胜利时
                    if (maxWave < 12)
                    {
                        player.TrialTowerInfo.SetLevel(isSingle, newStorey, 12);
                        await Api.Rank
                            .TryInsertAsync(rankId, player.Guid, isSingle 
                            ? player.TrialTowerInfo.SingleLevel : player.TrialTowerInfo.AllLevel);
                    }
                }
                else
                {
                    // 下一层
                    resetDaliy = true;
                    // Moving up stores the next storey with wave 0 and marks the daily bits for
                    // reset. The reset happens only after this storey's daily rewards are paid
                    // below.
                    player.TrialTowerInfo.SetLevel(isSingle, newStorey+1, 0);
                    await Api.Rank
                            .TryInsertAsync(rankId, player.Guid, isSingle
                            ? player.TrialTowerInfo.SingleLevel : player.TrialTowerInfo.AllLevel);
                }
                player.Role.SetTaskMaxRecord(1103, level);
                // Every fifth storey (5, 10, 15 and so on) keeps a server-wide list of first
                // clearers. The list is skipped when the stored best wave on this storey was
                // already 12.
                if (newStorey % 5 == 0)
                {
                    if (maxWave != 12)
                    {
                        var count = await Api.Rank
                            .CountAsync(rankId, newStorey);
                        // Only the first 20 entries join the list. Each gets a score of 20 minus
                        // the number of entries before it, so the first clearer scores 20 and the
                        // second 19.
                        if (count < 20)
                        {
                            await Api.Rank
                                .TryInsertAsync(rankId, newStorey, player.Guid, 20 - count);
                            var myIndex = await Api.Rank
                                .QueryIndexAsync(rankId, newStorey, player.Guid);
                            // An index of at most 10 earns the rank reward for this storey and
                            // index, sent by mail. A missing config or bonus only logs a warning.
                            if (myIndex <= 10)
                            {
                                var rankRewardConfig = TrialTowerRankRewardConfigCategory.Instance.GetConfig(isSingle, newStorey);
                                if (rankRewardConfig != null)
                                {
                                    var bonus = rankRewardConfig.GetRankBonusInfoByKey(false, myIndex);
                                    if (bonus != null)
                                    {
                                        var email = Mail.Personal.Create(Mail_TrialTowerRankTitle
                                        , Mail.Localize(isSingle ? Mail_TrialTowerRankContent : Mail_TrialTowerRankContent1
                                        , newStorey))
                                        .SetAttach(bonus, "试炼塔前十")
                                        .SetSendTime(DateMgr.Game.Now);
                                        MailComponentSystem.Post(email, player.Guid);
                                    }
                                    else
                                    {
                                        Log.Warning($"TrialTowerRankRewardConfig配置为空，检查是否配置或者重写: {isSingle}:{newStorey}:{myIndex}");
                                    }
                                }
                                else
                                {
                                    Log.Warning($"TrialTowerRankRewardConfig配置为空，检查是否配置或者重写: {isSingle}:{newStorey}:{myIndex}");
                                }
                            }
                            // The entry at index 10 marks this storey as reached server-wide.
                            // CMD_TRIAL_TOWER_RANK_REWARD_ALL checks that mark before paying its
                            // all-server reward.
                            if (myIndex == 10)
                            {
                                GameWorldSystem.SetTrialRankMaxStorey(GameWorld.I.Game, newStorey, isSingle);
                            }
                        }
                    }
                }
            }
            else if (wave > maxWave)
            {
                player.TrialTowerInfo.SetLevel(isSingle, newStorey, wave);
                await Api.Rank
                            .TryInsertAsync(rankId, player.Guid, isSingle
                            ? player.TrialTowerInfo.SingleLevel : player.TrialTowerInfo.AllLevel);
            }

            int num = 0;
            // Each index below wave whose daily bit is unset adds its DaliyRewardNum entry, then
            // the bit is set. For example, with entries [5, 5, 8], bit 0 already set and wave 3,
            // num becomes 13.
            for (int i = 0; i < wave && i < waveCount; i++)
            {
                if (!player.TrialTowerInfo.CheckDailyBit(isSingle, i))
                {
                    num += storeyConfg.DaliyRewardNum[i];
                    player.TrialTowerInfo.SetDailyBit(isSingle, i);
                }
            }
            if (resetDaliy)
            {
                player.TrialTowerInfo.ResetDailyData(isSingle);
            }
            player.HookBattles.Get((int)type)?.Clear();

            var rsult = new DData();

            // The total is granted as item 1142 and the role's exported bonus is returned. With
            // nothing to pay, the result is an empty DData.
            if (num > 0)
            {
                player.GiveBonus(1142, num, "试炼塔");
                var bonus = player.Role.ExportBonus();
                rsult.Set("bonus", bonus);
            }
            return rsult;
        }
    }
}
