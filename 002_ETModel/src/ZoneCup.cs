/*
 * Holds a zone's 战纹 cup as a zone gameplay domain with four saved sections: profile, vote users,
 * members and vote matches. Import registers each section, then rebuilds the member lookup array
 * with RefreshMembers. The protected constructor lets another domain reuse this layout under its
 * own name.
 */
namespace ETModel
{
    /// <summary>
    /// 玩家战纹图录
    /// </summary>
    public class ZoneCup : ZoneGameplayDomain
    {
        public class SaveKey
        {
            public const string Profile = "p1";
            public const string Members = "p2";
            public const string VoteUsers = "p3";
            public const string VoteMatchs = "p4";

            public static readonly string[] All =
            {
                Profile,
                Members,
                VoteUsers,
                VoteMatchs,
            };
        }

        /// <summary>
        /// 玩儿复用即时间戳
        /// </summary>
        public ZoneCupProfile Profile;

        /// <summary>
        /// 报名玩家
        /// </summary>
        public ZoneCupMemberContainer Members;

        /// <summary>
        /// 玩家投票
        /// </summary>
        public ZoneCupVoteUsers VoteUsers;

        /// <summary>
        /// 投票对战
        /// </summary>
        public ZoneCupMatchContainer VoteMatches;

        public bool IsEmpty => Members.Count == 0;

        protected override string[] DataKeys => SaveKey.All;

        public ZoneCup() : base(nameof(ZoneCup))
        {
        }

        /// <summary>
        /// Another feature's cup of the same shape, kept under its own name.
        /// </summary>
        protected ZoneCup(string name) : base(name)
        {
        }

        protected override void Import(DData data)
        {
            Profile = AddDObject(new ZoneCupProfile(this, data));
            VoteUsers = AddDObject(new ZoneCupVoteUsers(this, data));
            Members = AddDContainer(new ZoneCupMemberContainer(this, data));
            VoteMatches = AddDContainer(new ZoneCupMatchContainer(this, data));
            // Runs after the member container is loaded, so that GetMember by number sees the
            // loaded members.
            Members.RefreshMembers();
        }
    }
}
