/*
 * Stores each role's cup vote as one int: the target side in the low two bits and the vote count
 * above them.
 */
namespace ETModel
{
    /// <summary>
    /// 战纹投票玩家
    /// </summary>
    public class ZoneCupVoteUsers : AGameplayObject
    {
        public override string DataKey => ZoneCup.SaveKey.VoteUsers;

        public ZoneCupVoteUsers(DDomain domain, DData db = null):base(domain, db)
        {

        }

        public void SetVote(string role, int target, int num)
        {
            // target must be from 0 to 3. Example: target 2 and num 5 store 22.
            SetInt(role, (num << 2) + target);
        }

        public (int target, int num) GetVote(string role)
        {
            int value = GetInt(role, 0);
            // Unpacks the stored value. Example: 22 gives target 2 and num 5. A role that never
            // voted gives (0, 0).
            int target = value & 3;
            int num = value >> 2;
            return (target, num);
        }
    }
}
