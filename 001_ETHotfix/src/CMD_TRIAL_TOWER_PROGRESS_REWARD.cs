/*
 * Pays trial tower stage rewards (IDs 8502 and 8504) and the all-server storey reward (ID 8505).
 * Each paid stage sets a wave bit for its storey and index. The all-server reward uses a separate
 * server bit and requires the storey to have been marked by the first-ten logic in
 * CMD_TRIAL_TOWER_BALANCE_GAME.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 试炼塔领阶段性奖励
    /// </summary>
    public class CMD_TRIAL_TOWER_PROGRESS_REWARD : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 8502;
        }

        public override async ETTask<DData> ProcessCommand(Player player, DData args)
        {
            // "id" is a reward config key, not a storey; the config supplies the mode and the
            // storey. An unknown key returns Data_Error.
            int key = args.QueryInt("id");
            var config= TrialTowerRewardConfigCategory.Instance.Get(key);
            if (config==null)
            {
                return ResponseUtil.CommonError(nameof(Localize.Data_Error));
            }
            var bonus = config.GetBonusInfos();
            for (int i = 0; i < bonus.Count; i++)
            {
                // Goes through every bonus entry of this one storey and pays only those
                // CanClaimReward allows. The wave bit is set right after each payment.
                if (player.TrialTowerInfo.CanClaimReward(config.IsSingle, config.Storey, i))
                {
                    player.GiveBonus(bonus[i].ClassId, bonus[i].Amount, "试炼塔");
                    player.TrialTowerInfo.SetWaveBit(config.IsSingle, config.Storey, i, true);
                }
            }
            return ResponseUtil.Success;
        }
    }


    public class TRIAL_TOWER_PROGRESS_REWARD_ALL : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 8504;
        }

        public override async ETTask<DData> ProcessCommand(Player player, DData args)
        {
            int key = args.QueryInt("id");
            var config = TrialTowerRewardConfigCategory.Instance.Get(key);
            if (config == null)
            {
                return ResponseUtil.CommonError(nameof(Localize.Data_Error));
            }
            // Walks the storey list for the config's mode upward from its own storey. Because
            // begin is Storey - 1, storey 3 starts at index 2, so the list is taken as ordered by
            // storey starting from 1.
            var group = TrialTowerRewardConfigCategory.Instance.GetGroup(config.IsSingle);
            int begin = config.Storey-1;
            for (int i = begin; i < group.Count; i++)
            {
                var currConfig = group[i];
                var bonus = currConfig.GetBonusInfos();
                int c = 0;
                // The stage count comes from CommonConfig.TrialTowerStageRewardIndex, and the same
                // index j picks the bonus entry.
                for (int j = 0; j < CommonConfig.TrialTowerStageRewardIndex.Length; j++)
                {
                    if (player.TrialTowerInfo.CanClaimReward(currConfig.IsSingle, currConfig.Storey, j))
                    {
                        c++;
                        player.GiveBonus(bonus[j].ClassId, bonus[j].Amount, "试炼塔");
                        player.TrialTowerInfo.SetWaveBit(currConfig.IsSingle, currConfig.Storey, j, true);
                    }
                }
                // If nothing was claimable on this storey and any of its stage bits is still
                // unset, the walk ends. A storey whose bits are all set is passed over and the
                // walk continues.
                if (c == 0)
                {
                    for (int j = 0; j < CommonConfig.TrialTowerStageRewardIndex.Length; j++)
                    {
                        if (player.TrialTowerInfo.CheckWaveBit(currConfig.IsSingle, currConfig.Storey, j) == false)
                        {
                            return ResponseUtil.Success;
                        }
                    }
                }
            }
            return ResponseUtil.Success;
        }
    }
    /// <summary>
    /// 试炼塔 领取全服奖励
    /// </summary>
    public class CMD_TRIAL_TOWER_RANK_REWARD_ALL : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 8505;
        }

        public override async ETTask<DData> ProcessCommand(Player player, DData args)
        {
            int storey = args.QueryInt("storey");
            bool isSingle = args.QueryBoolean("s");
            var config = TrialTowerRankRewardConfigCategory.Instance.GetConfig(isSingle, storey);
            if (config == null)
            {
                return ResponseUtil.CommonError(nameof(Localize.Data_Error));
            }
            // Pays only when the server has this storey marked and the player's server bit is
            // unset. The bit is set before the bonus is given. Success is returned in every other
            // case as well.
            if (GameWorldSystem.CheckTrialRankMaxStorey(GameWorld.I.Game,storey, isSingle)==true)
            {
                if (player.TrialTowerInfo.CheckWaveServerBit(isSingle, storey)==false)
                {
                    player.TrialTowerInfo.SetWaveServerBit(isSingle, storey, true);
                    var bonus = config.GetRankBonusInfoByKey(true, 0);
                    player.GiveBonus(bonus, "试炼塔全服");
                }
            }
            return ResponseUtil.Success;
        }
    }
}
