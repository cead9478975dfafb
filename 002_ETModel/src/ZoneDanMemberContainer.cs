using System.Collections.Generic;
using System.Linq;

namespace ETModel
{
    /// <summary>
    /// 段位玩家: ranked from 1, the guid is the container index.
    /// </summary>
    public class ZoneDanMember : AGameplayEntity
    {
        public string Guid => m_Index;

        public int Rank
        {
            get => GetInt("p1");
            set => SetInt("p1", value);
        }

        /// <summary>
        /// The team the game server sent: the client's own keys (name, ...) and the role's power.
        /// </summary>
        public DData Team
        {
            get => GetData("p2");
            set => SetData("p2", value);
        }

        /// <summary>
        /// Inner address of the member's game server.
        /// </summary>
        public string Server
        {
            get => GetString("p3");
            set => SetString("p3", value);
        }

        /// <summary>
        /// The rank at the last daily settlement; 0 for a member who joined after it.
        /// </summary>
        public int DayRank
        {
            get => GetInt("p4");
            set => SetInt("p4", value);
        }

        /// <summary>
        /// The best (lowest) rank reached.
        /// </summary>
        public int Best
        {
            get => GetInt("p5");
            set => SetInt("p5", value);
        }

        public string Name => Team?.QueryString("name");

        public ZoneDanMember(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
        {
        }
    }

    /// <summary>
    /// 段位玩家容器
    /// </summary>
    public class ZoneDanMemberContainer : AGameplayContainer
    {
        public override string DataKey => ZoneDan.SaveKey.Members;

        public IEnumerable<ZoneDanMember> Members => Values.Cast<ZoneDanMember>();

        public ZoneDanMemberContainer(DDomain domain, DData db = null)
            : base(domain, db) { }

        protected override DEntity DefaultCreateChildEntity(string index, bool isDirty, DData entityDB)
        {
            return new ZoneDanMember(this, index, entityDB, isDirty);
        }

        public ZoneDanMember GetMember(string guid)
        {
            return Query(guid) as ZoneDanMember;
        }

        /// <summary>
        /// A newcomer ranks below the last member.
        /// </summary>
        public ZoneDanMember AddMember(string guid)
        {
            int rank = Members.Select(m => m.Rank).DefaultIfEmpty().Max() + 1;
            return New(guid, new DData("p1", rank, "p5", rank)) as ZoneDanMember;
        }
    }
}
