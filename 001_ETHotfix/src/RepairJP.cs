/*
 * Applies one-time repairs to a Role under this class's own keys; Execute runs them in order and
 * reuses RepairHive's zone cup shop refresh under a separate key. Most repairs gate on TrySetFixed
 * at the start. RepairLodeLevelReset instead checks CheckFixed first and calls SetFixed only after
 * its work, so an early return on the config check leaves the key unmarked.
 */
using ETModel;

namespace ETHotfix
{
    public static class RepairJP
    {
        public const int KeyExample = 0;
        public const int KeyChallengeDungeonReset = 1;
        public const int RefreshZoneCupShop20261009 = 2;
        public const int ResetTacticalTrialInfo20261030 = 3;
        public const int ResetLodeLevel20261118 = 4;

        public static void Execute(Role self)
        {
            RepairChallengeDungeonReset(self, KeyChallengeDungeonReset);
            RepairHive.RepairRefreshZoneCupShop(self, RefreshZoneCupShop20261009);
            RepairTacticalTrialInfoReset(self, ResetTacticalTrialInfo20261030);
            RepairLodeLevelReset(self, ResetLodeLevel20261118);
        }

        public static void RepairLodeLevelReset(Role self, int key)
        {
            if (self.SerProfile.CheckFixed(key)) return;

            // Runs only while all four lode config categories report MaxLevel 19; a null category
            // also fails, since null compares unequal to 19.
            if ((LodeGoldConfigCategory.Instance?.MaxLevel != 19)
                || (LodeUnitExpConfigCategory.Instance?.MaxLevel != 19)
                || (LodeEmblemCoinConfigCategory.Instance?.MaxLevel != 19)
                || (LodeHeroDustConfigCategory.Instance?.MaxLevel != 19))
                return;

            // max starts at 19, so the record is never lowered below 19. Core lodes are clamped
            // before the comparison, so only non-core lodes can raise max. Example: Gold at 22
            // becomes 19, and a record of 22 is lowered to 19.
            int max = 19;
            foreach (LodeEns ens in self.Lodes.Values)
            {
                bool core = ens.ID == (int)eLode.Gold
                    || ens.ID == (int)eLode.UnitExp
                    || ens.ID == (int)eLode.EmblemCoin
                    || ens.ID == (int)eLode.HeroDust;

                if (core && ens.Level > 19)
                {
                    int old = ens.Level;
                    ens.Level = 19;
                    Log.Info($"矿脉等级回退 r59745：角色={self.Guid}，矿脉={ens.ID}，等级={old}->{19}");
                }

                if (ens.Level > max)
                    max = ens.Level;
            }

            // The record is only ever lowered here, never raised.
            int record = self.GetRecord(RecordExample.LodeMaxLevel);
            if (record > max)
            {
                self.SetRecord(RecordExample.LodeMaxLevel, max);
                Log.Info($"矿脉最高等级记录回退 r59745：角色={self.Guid}，记录={record}->{max}");
            }

            self.SerProfile.SetFixed(key, true);
        }

        public static void RepairExample(Role self, int key)
        {
            if (!self.SerProfile.TrySetFixed(key)) return;
        }

        public static void RepairChallengeDungeonReset(Role self, int key)
        {
            if (!self.SerProfile.TrySetFixed(key)) return;

            self.ChallengeDungeonInfo.ResetDailyState();
        }

        public static void RepairTacticalTrialInfoReset(Role self, int key)
        {
            if (!self.SerProfile.TrySetFixed(key)) return;

            // 넘져온 기록 삭제하기
            self.TacticalTrialInfo.Clear();
        }
    }
}
