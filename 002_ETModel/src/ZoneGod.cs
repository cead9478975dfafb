namespace ETModel
{
    /// <summary>
    /// 众神之域: the regions of a zone by partid.
    /// </summary>
    public class ZoneGod : ZoneGameplayDomain
    {
        public class SaveKey
        {
            public const string Regions = "p1";

            public static readonly string[] All =
            {
                Regions,
            };
        }

        public ZoneGodRegionContainer Regions;

        protected override string[] DataKeys => SaveKey.All;

        public ZoneGod() : base(nameof(ZoneGod))
        {
        }

        protected override void Import(DData data)
        {
            Regions = AddDContainer(new ZoneGodRegionContainer(this, data));
        }
    }

    /// <summary>
    /// One region: its seats by rank (rank 1 is the host, 神域主), and the host's guards (守护军),
    /// grey-robes (灰衣人), pending requests and statistics.
    /// </summary>
    public class ZoneGodRegion : AGameplayEntity
    {
        public int PartId => int.Parse(m_Index);

        /// <summary>
        /// Rank ("1".."n") to seat {nick, name, power, zone, team}; a robot seat is {robot, name, power}.
        /// </summary>
        public DData Seats
        {
            get => GetData("p1");
            set => SetData("p1", value);
        }

        /// <summary>
        /// When the host took rank 1.
        /// </summary>
        public long Since
        {
            get => GetLong("p2");
            set => SetLong("p2", value);
        }

        public List<string> Guards
        {
            get => GetStringList("p3") ?? new List<string>();
            set => Set("p3", value);
        }

        public List<string> Grayers
        {
            get => GetStringList("p4") ?? new List<string>();
            set => Set("p4", value);
        }

        /// <summary>
        /// Requester nick to kind: 1 guard, 2 grey-robe.
        /// </summary>
        public DData Requests
        {
            get => GetData("p5") ?? new DData();
            set => SetData("p5", value);
        }

        /// <summary>
        /// Blessings (战神降福) the host has not claimed.
        /// </summary>
        public int Blesses
        {
            get => GetInt("p6");
            set => SetInt("p6", value);
        }

        /// <summary>
        /// Challenges the host has won since taking rank 1.
        /// </summary>
        public int Defends
        {
            get => GetInt("p7");
            set => SetInt("p7", value);
        }

        public DData Seat(int rank) => Seats.QueryData(rank.ToString());

        public string Host => Seat(1)?.QueryString("nick");

        /// <summary>
        /// The seat of nick, 0 when it holds none.
        /// </summary>
        public int RankOf(string nick)
        {
            foreach (var kv in Seats)
            {
                if (nick != null && ((DData)kv.Value).QueryString("nick") == nick)
                {
                    return int.Parse(kv.Key);
                }
            }
            return 0;
        }

        public ZoneGodRegion(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
        {
        }
    }

    public class ZoneGodRegionContainer : AGameplayContainer
    {
        public override string DataKey => ZoneGod.SaveKey.Regions;

        public IEnumerable<ZoneGodRegion> Regions => Values.Cast<ZoneGodRegion>();

        public ZoneGodRegionContainer(DDomain domain, DData db = null) : base(domain, db)
        {
        }

        protected override DEntity DefaultCreateChildEntity(string index, bool isDirty, DData entityDB)
        {
            return new ZoneGodRegion(this, index, entityDB, isDirty);
        }

        /// <summary>
        /// The region hosted by nick, or null.
        /// </summary>
        public ZoneGodRegion GetHosted(string nick) => nick == null ? null : Regions.FirstOrDefault(r => r.Host == nick);
    }
}
