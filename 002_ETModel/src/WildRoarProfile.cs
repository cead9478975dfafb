/*
 * Stores a 迷踪兽 domain's profile as a gameplay object under the profile save key, with a long
 * Version in "p1" and an int State in "p2".
 */
namespace ETModel
{
    /// <summary>
    /// 迷踪兽演算书
    /// </summary>
    public class WildRoarProfile : AGameplayObject
    {
        public override string DataKey => WildRoarData.SaveKey.Profile;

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

        public WildRoarProfile(DDomain domain, DData db = null):base(domain, db)
        {

        }
    }
}
