/*
 * Holds a zone's 迷踪兽 data with the same two sections as WildRoarData, a WildRoarProfile under "p1"
 * and a WildRoarLegionContainer under "p2", but as a zone gameplay domain. LegionCount and IsJoin
 * read the legion container, so they need Import to have run first.
 */
namespace ETModel
{
    /// <summary>
    /// 玩家迷踪兽数据
    /// </summary>
    public class ZoneWildRoarData : ZoneGameplayDomain
    {
        public class SaveKey
        {
            public const string Profile = "p1";
            public const string Legions = "p2";

            public static readonly string[] All =
            {
                Profile,
                Legions,
            };
        }

        /// <summary>
        /// 玩儿复用即时间戳
        /// </summary>
        public WildRoarProfile Profile;

        /// <summary>
        /// 参与战团
        /// </summary>
        public WildRoarLegionContainer Legions;

        public int LegionCount => Legions.Count;

        protected override string[] DataKeys => SaveKey.All;

        public ZoneWildRoarData() : base(nameof(ZoneWildRoarData))
        {
        }

        protected override void Import(DData data)
        {
            Profile = AddDObject(new WildRoarProfile(this, data));
            Legions = AddDContainer(new WildRoarLegionContainer(this, data));
        }

        public bool IsJoin(string legion)
        {
            return Legions.Contains(legion);
        }
    }
}
