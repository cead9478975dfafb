/*
 * Holds a player's 迷踪兽 data as a distributed gameplay domain with two saved sections. Import
 * registers a WildRoarProfile under "p1" and a WildRoarLegionContainer under "p2". LegionCount and
 * IsJoin read the container, so they can only be used after Import has run.
 */
namespace ETModel
{
    /// <summary>
    /// 玩家迷踪兽数据
    /// </summary>
    public class WildRoarData : DistGameplayDomain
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

        public WildRoarData() : base(nameof(WildRoarData))
        {
        }

        protected override void Import(DData data)
        {
            Profile = AddDObject(new WildRoarProfile(this, data));
            Legions = AddDContainer(new WildRoarLegionContainer(this, data));
        }

        public bool IsJoin(string legion)
        {
            // A legion counts as joined when its guid is an entry in the container.
            return Legions.Contains(legion);
        }
    }
}
