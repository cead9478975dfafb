/*
 * Tracks the rewards a role has selected as a mask in SelectBonus. A charge event selects the
 * first config. On each step while server-activated, and on expiry, the rewards of every selected
 * config are mailed and the mask is cleared. The handler is registered in OnInitialized and
 * removed in OnDispose with the same signature.
 */
using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 春郊许愿
    /// </summary>
    public class Theme_SpringOutingWish : Theme_Expired
    {
        public const string Mail_SpringOutingWishTittle = "Mail_SpringOutingWishTittle";
        public const string Mail_SpringOutingWishContent = "Mail_SpringOutingWishContent";

        protected override void OnInitialized()
        {
            // The event carries a role and an amount, and the handler does not use the amount.
            Game.EventSystem.Register<Role, int>(10002, RoleRecordCharged);
        }

        protected override void OnDispose()
        {
            Game.EventSystem.UnRegister(10002, new Action<Role, int>(RoleRecordCharged));
        }

        protected override void OnStep(Role role, Theme theme)
        {
            if (IsServerActivated(theme)) DoExpireTaskBonus(role, theme);
        }

        protected override void DoExpiredBonus(Role role, Theme theme, bool expired = true)
        {
            DoExpireTaskBonus(role, theme, expired);
        }

        /// <summary>
        /// 活动结束时给邮件
        /// </summary>
        protected override void DoExpireTaskBonus(Role role, Theme theme, bool expired = true)
        {
            var target = theme as SpringOutingWish;
            // With no selection nothing is mailed, but the mask is still reset below.
            if(target.SelectBonus > 0)
            {
                var binfos = new List<BonusInfo>();
                var configs = theme.GetConfigs();
                foreach(var pair in configs)
                {
                    // CheckBit tests SelectBonus against each config key, and only configs that
                    // pass add their rewards.
                    if (BitsHelper.CheckBit(target.SelectBonus, pair.Key)) binfos.AddRange(pair.Value.GetBonusInfos());
                }

                var config = theme.GetConfig();
                // The mail is posted under the theme's domain with its send time set to the start
                // of the current game day, and its attachments are labelled with the theme
                // config's name.
                MailComponentSystem.Post(Mail.Personal.Create(Mail.Localize(Mail_SpringOutingWishTittle), Mail.Localize(Mail_SpringOutingWishContent))
                    .SetAttach(binfos, config.Name, false)
                    .SetSendTime(DateMgr.Game.GetDayStartTime()), theme.Domain.Guid);
            }

            // Clearing the mask stops the next step or expiry from mailing the same rewards again.
            target.SelectBonus = 0;
        }

        private void RoleRecordCharged(Role role, int amount)
        {
            var theme = role.GetTheme(ID) as SpringOutingWish;
            // Any charge selects only the first config; the theme is looked up by ID rather than
            // Index, and a role without this theme is ignored.
            if(theme != null) theme.SetBonusSelect(theme.GetFirstConfig().Id);
        }
    }
}
