/*
 * Holds a zone's 段位 data as a zone gameplay domain with a profile under "p1" and a member
 * container under "p2", both registered in Import. The protected constructor lets another domain
 * reuse this layout under its own name.
 */
namespace ETModel
{
    /// <summary>
    /// 段位数据
    /// </summary>
    public class ZoneDan : ZoneGameplayDomain
    {
        public class SaveKey
        {
            public const string Profile = "p1";
            public const string Members = "p2";

            public static readonly string[] All =
            {
                Profile,
                Members,
            };
        }

        public ZoneDanProfile Profile;

        public ZoneDanMemberContainer Members;

        protected override string[] DataKeys => SaveKey.All;

        public ZoneDan() : base(nameof(ZoneDan))
        {
        }

        /// <summary>
        /// Another feature's ladder of the same shape, kept under its own name.
        /// </summary>
        protected ZoneDan(string name) : base(name)
        {
        }

        protected override void Import(DData data)
        {
            Profile = AddDObject(new ZoneDanProfile(this, data));
            Members = AddDContainer(new ZoneDanMemberContainer(this, data));
        }
    }
}
