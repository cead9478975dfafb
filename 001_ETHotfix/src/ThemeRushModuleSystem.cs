using ETModel;

namespace ETHotfix
{
    public static class ThemeRushModuleSystem
    {
        /// <summary>
        /// Each dirty entry is broadcast once to every online player, and then the list is cleared.
        /// </summary>
        public static void Update(this ThemeRushModule self)
        {
            foreach (ThemeRushData progress in self.SyncDirties)
            {
                ThemeRushData current = progress;
                SingleComponent<PlayerComponent>.Instance.BroadcastAction(role => self.OnUpdate(role, current),
                    nameof(ThemeRushModule));
            }
            self.SyncDirties.Clear();
        }

        static void OnUpdate(this ThemeRushModule self, Role role, ThemeRushData data)
        {
            Theme theme = role.GetTheme(data.ThemeId);
            // Players who do not have this theme are skipped.
            if (theme != null) theme.ShareProgValue = data.ProgValue;
        }

        public static void AddProgress(this ThemeRushModule self, Theme theme, int prog)
        {
            ThemeRushData rush = self.GetWorking(theme.ID);
            // Progress is dropped when no working entry exists for the theme.
            if (rush != null) rush.ProgValue += prog;
        }

        public static int GetProgress(this ThemeRushModule self, Theme theme)
        {
            // Looks the entry up by both ID and start time, so an entry from another run returns
            // 0.
            ThemeRushData rush = self.GetValue(theme.ID, theme.StartTime);
            return rush != null ? rush.ProgValue : 0;
        }
    }
}
