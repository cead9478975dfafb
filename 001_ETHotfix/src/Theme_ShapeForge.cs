/*
 * Pays theme rewards per config number once each entry is finished. DoBonus pays a single entry
 * straight to the role. On expiry, every finished and unclaimed entry is collected and sent in one
 * batch.
 */
using ETModel;

namespace ETHotfix
{
    public class Theme_ShapeForge : Theme_Expired
    {
        public override string DoBonus(Role role, int no)
        {
            var theme = role.GetTheme(Index);
            if (theme == null) return "Activity_Expired";

            // Number 0 is never paid, and entries that are already claimed or unfinished return
            // null just like a success, so the caller sees no error for them.
            if (no == 0 || theme.IsBonused(no) || !theme.IsFinish(no)) return null;
            var config = theme.GetConfig(no);
            if (config == null) return null;

            // The entry is marked before the reward is given, so the same number cannot be paid
            // twice.
            theme.SetBonused(no);
            role.GiveBonus(config.GetBasicBonusInfo(), Name);

            LogToDB(role, no, false, false);
            return null;
        }

        protected override void DoExpiredBonus(Role role, Theme theme, bool expired = true)
        {
            var configs = theme.GetConfigs();
            if(configs != null)
            {
                var builder = BonusInfos.Create();
                foreach(var pair in configs)
                {
                    // Uses the same skip rules as DoBonus, including key 0.
                    if (pair.Key == 0 || theme.IsBonused(pair.Key) || !theme.IsFinish(pair.Key)) continue;

                    theme.SetBonused(pair.Key);
                    LogToDB(role, pair.Key, expired, false);

                    builder.Add(pair.Value.GetBasicBonusInfo());
                }

                if(!builder.IsEmpty) SendBonus(role, theme, builder.Export(), expired);
            }
        }
    }
}
