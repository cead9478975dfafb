/*
 * A zone's dice-map state on the center server, held as one container of players keyed by guid.
 * Import wraps the loaded data in a ZoneDiceMapPlayerContainer, and that container builds a
 * ZoneDiceMapPlayer for each child through DefaultCreateChildEntity. Each player keeps its fields
 * under short keys p1 to p6 of its own entity data. GetOrAdd returns the stored player for a guid
 * or creates an empty one on first use.
 */
namespace ETModel
{
    /// <summary>
    /// 周年庆骰子 on the center server: the dice-map players of the zone by guid, stored as
    /// "ZoneDiceMapMatch:{id}:p1".
    /// </summary>
    public class ZoneDiceMapMatch : ZoneGameplayDomain
    {
        /// <summary>
        /// DataKeys returns All, so a section key left out of All is not among the domain's data
        /// keys.
        /// </summary>
        public class SaveKey
        {
            public const string Players = "p1";

            public static readonly string[] All = { Players };
        }

        /// <summary>
        /// Assigned by Import and null before it runs.
        /// </summary>
        public ZoneDiceMapPlayerContainer Players;

        protected override string[] DataKeys => SaveKey.All;

        public ZoneDiceMapMatch() : base(nameof(ZoneDiceMapMatch))
        {
        }

        /// <summary>
        /// The container's DataKey is SaveKey.Players, which ties it to the same "p1" that DataKeys
        /// lists.
        /// </summary>
        protected override void Import(DData data)
        {
            Players = AddDContainer(new ZoneDiceMapPlayerContainer(this, data));
        }
    }

    /// <summary>
    /// A player on the dice map: where it stands, its game server, the players last offered to
    /// it, the one it plays against and its wins.
    /// </summary>
    public class ZoneDiceMapPlayer : AGameplayEntity
    {
        public string Guid => m_Index;

        public int Index
        {
            get => GetInt("p1");
            set => SetInt("p1", value);
        }

        public int Level
        {
            get => GetInt("p2");
            set => SetInt("p2", value);
        }

        public string Server
        {
            get => GetString("p3");
            set => SetString("p3", value);
        }

        /// <summary>
        /// With nothing under p4, the getter hands back a new empty list rather than null. That
        /// list is not kept, so an item added to it is lost unless the list is assigned back
        /// through the setter.
        /// </summary>
        public List<string> Offers
        {
            get => GetStringList("p4") ?? new List<string>();
            set => Set("p4", value);
        }

        public string Match
        {
            get => GetString("p5");
            set => SetString("p5", value);
        }

        public int Wins
        {
            get => GetInt("p6");
            set => SetInt("p6", value);
        }

        public ZoneDiceMapPlayer(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
        {
        }
    }

    public class ZoneDiceMapPlayerContainer : AGameplayContainer
    {
        public override string DataKey => ZoneDiceMapMatch.SaveKey.Players;

        /// <summary>
        /// The cast holds for children made by DefaultCreateChildEntity below.
        /// </summary>
        public IEnumerable<ZoneDiceMapPlayer> Players => Values.Cast<ZoneDiceMapPlayer>();

        public ZoneDiceMapPlayerContainer(DDomain domain, DData db = null) : base(domain, db)
        {
        }

        protected override DEntity DefaultCreateChildEntity(string index, bool isDirty, DData entityDB)
        {
            return new ZoneDiceMapPlayer(this, index, entityDB, isDirty);
        }

        public ZoneDiceMapPlayer GetPlayer(string guid) => Query(guid) as ZoneDiceMapPlayer;

        /// <summary>
        /// A guid already present returns its player; otherwise New creates the player with empty
        /// data, so its ints and strings read as whatever the base accessors give for absent keys.
        /// </summary>
        public ZoneDiceMapPlayer GetOrAdd(string guid) => GetPlayer(guid) ?? (ZoneDiceMapPlayer)New(guid, new DData());
    }
}
