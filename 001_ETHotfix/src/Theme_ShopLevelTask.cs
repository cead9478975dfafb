/*
 * When a shop purchase succeeds in the base handler, the theme's tasks are then claimed through
 * DoBonusTasks, and the first non-null error from either step is returned.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 购买{0}个礼包
    /// ① 购买即完成
    /// ② 每次购买完成所有主题任务
    /// </summary>
    public class Theme_ShopLevelTask : Theme_HomoTask
    {
        public override string DoShop(Role role, int no, int num = 1)
        {
            var ret = base.DoShop(role, no, num);
            if (ret != null) return ret;

            ret = DoBonusTasks(role);
            if (ret != null) return ret;
            return null;
        }
    }
}
