/*
 * Handles the Wandeng arena requests, IDs 1830 to 1833, 1835 and 1836, by calling the matching
 * WandengService method. Info, prepare, play, box bonus and rank share one guard. It looks up the
 * role's Wandeng theme, answers "Activity_Over" when the theme is missing or not open, then calls
 * WandengService.EnsureDay before the service call. Balance skips that guard and instead runs
 * WandengService.Balance inside a receipt from WandengGameBridge.Capture.
 */
namespace ETHotfix
{
    /// <summary>沃顿擂台 拉信息</summary>
    public class CMD_WANDENG_INFO : RoleCommand
    {
        public override ushort GetMsgID() { return 1830; }
        public override async ETModel.ETTask<ETModel.DData> ProcessCommand(ETModel.Player player, ETModel.DData args)
        {
            var wd = player.Role.GetThemeByType(ETModel.ThemeType.Wandeng) as ETModel.Wandeng;
            // The as cast gives null when the role's theme of this type is not a Wandeng. That
            // case gets the same Activity_Over error as a closed activity.
            if (wd == null || !wd.IsOpening()) return ETModel.ResponseUtil.CommonError("Activity_Over");
            // EnsureDay runs only after the open check passes, and always before the service call.
            WandengService.EnsureDay(player.Role, wd);
            return await WandengService.Info(player, wd, args);
        }
    }

    /// <summary>战前准备</summary>
    public class CMD_WANDENG_PREPARE : RoleCommand
    {
        public override ushort GetMsgID() { return 1831; }
        public override async ETModel.ETTask<ETModel.DData> ProcessCommand(ETModel.Player player, ETModel.DData args)
        {
            // Awaiting an already completed task keeps the async signature while Prepare itself
            // runs synchronously and its DData is returned directly.
            await ETModel.ETTask.CompletedTask;
            var wd = player.Role.GetThemeByType(ETModel.ThemeType.Wandeng) as ETModel.Wandeng;
            if (wd == null || !wd.IsOpening()) return ETModel.ResponseUtil.CommonError("Activity_Over");
            WandengService.EnsureDay(player.Role, wd);
            return WandengService.Prepare(wd, args);
        }
    }

    /// <summary>开始挑战</summary>
    public class CMD_WANDENG_PLAY : RoleCommand
    {
        public override ushort GetMsgID() { return 1832; }
        public override async ETModel.ETTask<ETModel.DData> ProcessCommand(ETModel.Player player, ETModel.DData args)
        {
            var wd = player.Role.GetThemeByType(ETModel.ThemeType.Wandeng) as ETModel.Wandeng;
            if (wd == null || !wd.IsOpening()) return ETModel.ResponseUtil.CommonError("Activity_Over");
            WandengService.EnsureDay(player.Role, wd);
            return await WandengService.Play(player, wd, args);
        }
    }

    /// <summary>战果结算</summary>
    public class CMD_WANDENG_BALANCE : RoleCommand
    {
        public override ushort GetMsgID() { return 1833; }
        public override async ETModel.ETTask<ETModel.DData> ProcessCommand(ETModel.Player player, ETModel.DData args)
        {
            // The receipt is disposed only after Balance completes, because the await sits inside
            // the using statement. No theme lookup, open check or EnsureDay happens here.
            using (var receipt = WandengGameBridge.Capture(player, args))
                return await WandengService.Balance(player, args);
        }
    }

    /// <summary>领取累计通关宝箱</summary>
    public class CMD_WANDENG_BOX_BONUS : RoleCommand
    {
        public override ushort GetMsgID() { return 1835; }
        public override async ETModel.ETTask<ETModel.DData> ProcessCommand(ETModel.Player player, ETModel.DData args)
        {
            var wd = player.Role.GetThemeByType(ETModel.ThemeType.Wandeng) as ETModel.Wandeng;
            if (wd == null || !wd.IsOpening()) return ETModel.ResponseUtil.CommonError("Activity_Over");
            WandengService.EnsureDay(player.Role, wd);
            // Box bonus and rank receive the role rather than the player, unlike info and play.
            return await WandengService.BoxBonus(player.Role, wd, args);
        }
    }

    /// <summary>进度排行榜</summary>
    public class CMD_WANDENG_RANK : RoleCommand
    {
        public override ushort GetMsgID() { return 1836; }
        public override async ETModel.ETTask<ETModel.DData> ProcessCommand(ETModel.Player player, ETModel.DData args)
        {
            var wd = player.Role.GetThemeByType(ETModel.ThemeType.Wandeng) as ETModel.Wandeng;
            if (wd == null || !wd.IsOpening()) return ETModel.ResponseUtil.CommonError("Activity_Over");
            WandengService.EnsureDay(player.Role, wd);
            return await WandengService.Rank(player.Role, wd, args);
        }
    }
}
