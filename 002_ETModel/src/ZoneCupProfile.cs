/*
 * Stores a cup's profile: a version, a state and a last number, plus int arrays for per-round
 * scores and final groups. Score rounds are stored under KEY(20 + round) and final groups under
 * KEY(group), so the offset keeps the two sets of keys apart.
 */
namespace ETModel
{
    /// <summary>
    /// 战纹数据
    /// </summary>
    public class ZoneCupProfile : AGameplayObject
    {
        private const int SCORE_INDEX = 20;

        public override string DataKey => ZoneCup.SaveKey.Profile;

        /// <summary>
        /// 服务器版本
        /// </summary>
        public long Version
        {
            get => GetLong("p1");
            set => SetLong("p1", value);
        }

        /// <summary>
        /// STATE
        /// </summary>
        public int State
        {
            get => GetInt("p2");
            set => SetInt("p2", value);
        }

        public int LastNumber
        {
            get => GetInt("p3");
            set => SetInt("p3", value);
        }

        public ZoneCupProfile(DDomain domain, DData db = null):base(domain, db)
        {

        }

        public void SetScoreRound(int round, int[] array)
        {
            // Example: round 1 is stored under KEY(21).
            Set(KEY(SCORE_INDEX + round), array);
        }

        public int[] GetScoreRound(int round)
        {
            return GetIntArray(KEY(SCORE_INDEX + round));
        }

        public void SetScoreRoundSlot(int round, int slot, int value)
        {
            string key = KEY(SCORE_INDEX + round);
            int[] result = GetIntArray(key);
            // The array must already exist. The slot is changed in place and the array is stored
            // again through Set.
            result[slot] = value;
            Set(key, result);
        }

        public int GetScoreRoundSlot(int round, int slot)
        {
            int[] result = GetIntArray(KEY(SCORE_INDEX + round));
            // Returns 0 when the round has no stored array.
            return result?[slot] ?? 0;
        }

        public void SetFinalGroup(int group, int[] array)
        {
            // Group arrays use KEY(group) without an offset, so group numbers from 20 up would
            // share keys with score rounds.
            Set(KEY(group), array);
        }

        public int[] GetFinalGroup(int group)
        {
            return GetIntArray(KEY(group));
        }

        public void SetFinalGroupSlot(int group, int slot, int value)
        {
            string key = KEY(group);
            int[] result = GetIntArray(key);
            result[slot] = value;
            Set(key, result);
        }

        public int GetFinalGroupSlot(int group, int slot)
        {
            int[] result = GetIntArray(KEY(group));
            // Returns 0 when the group has no stored array.
            return result?[slot] ?? 0;
        }
    }
}
