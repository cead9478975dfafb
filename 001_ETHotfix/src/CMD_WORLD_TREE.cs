/*
 * Lets a player collect the world tree's stored yield (ID 8800) and raise its level (ID 8801),
 * both in item 1166. Harvesting sums the numeric entries in Profile.WorldTreeData, clears them,
 * nets the total against Profile.WorldTreeArrears and grants only the surplus. Upgrading spends
 * item 1166 equal to the cost in the next level's config.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 世界树收获
    /// </summary>
    public class CMD_WORLD_TREE_HARVEST : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 8800;
        }

        public override async ETTask<DData> ProcessCommand(Player player, DData args)
        {
            int harvest = 0;
            var wData = player.Profile.WorldTreeData;
            if (wData == null)
            {
                wData = new DData();
            }
            // Only int and long values count. Any other entry is skipped but is still removed by
            // the Clear below.
            foreach (var data in wData.Values)
            {
                if (data is int or long)
                {
                    harvest += Convert.ToInt32(data);
                }
            }
            wData.Clear();
            // Assigning back stores the new empty DData when the profile had none.
            player.Profile.WorldTreeData = wData;
            // Arrears are paid off first and only the surplus is granted. Arrears of 30 and a
            // harvest of 50 give 20 of item 1166 and leave arrears at 0, while arrears of 80 leave
            // 30 owed and grant nothing.
            player.Profile.WorldTreeArrears -= harvest;
            if (player.Profile.WorldTreeArrears < 0)
            {
                player.GiveBonus(1166, -player.Profile.WorldTreeArrears, "世界树");
                player.Profile.WorldTreeArrears = 0;
            }
            return ResponseUtil.Success;
        }
    }
    /// <summary>
    /// 世界树提升等级
    /// </summary>
    public class CMD_WORLD_TREE_UP : RoleCommand
    {
        public override ushort GetMsgID()
        {
            return 8801;
        }
        public override async ETTask<DData> ProcessCommand(Player player, DData args)
        {
            int toLevel = player.Profile.WorldTreeLevel + 1;
            var worldTreeConfig = WorldTreeConfigCategory.Instance.Get(toLevel);
            // A missing config for the next level returns Data_Error, so the highest configured
            // level is the cap.
            if (worldTreeConfig == null)
            {
                return ResponseUtil.CommonError(nameof(Localize.Data_Error));
            }
            if (player.GetItemNum(1166) < worldTreeConfig.Cost)
            {
                return ResponseUtil.CommonError(nameof(Localize.NotEnough_Item));
            }
            // The cost is taken and the level raised only after the stock check passes.
            // Attributes, task 1090 and rank board 30 are then refreshed with the new level.
            player.CostItem(1166, worldTreeConfig.Cost, "世界树", true);
            player.Profile.WorldTreeLevel = toLevel;
            player.Role.CultivateData.RefreshWorldTreeAttr();
            player.AddExtraMessage(11, 38L);
            player.Role.RefreshTaskProg(1090);
            Api.Rank.TryInsert(player.Role, 30, toLevel);
            return ResponseUtil.Success;
        }
    }
}
