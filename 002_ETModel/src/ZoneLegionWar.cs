/*
 * A zone's legion war state as two containers: teams under "p1" and points under "p2". Import
 * builds both from the same loaded data, and each container picks its section through its DataKey
 * and creates its own entity type. GetTeam and GetPoint look up one entity by guid. GetPoints
 * scans every point for the ones held by a legion.
 */
namespace ETModel
{
    /// <summary>
    /// 军团战 of a zone: the members' war teams by role guid and the war points by point guid.
    /// </summary>
    public class ZoneLegionWar : ZoneGameplayDomain
    {
        /// <summary>
        /// DataKeys returns All, so a new section needs its key here as well as a container whose
        /// DataKey matches it.
        /// </summary>
        public class SaveKey
        {
            public const string Teams = "p1";
            public const string Points = "p2";

            public static readonly string[] All =
            {
                Teams,
                Points,
            };
        }

        public LegionWarTeamContainer Teams;

        public LegionWarPointContainer Points;

        protected override string[] DataKeys => SaveKey.All;

        public ZoneLegionWar() : base(nameof(ZoneLegionWar))
        {
        }

        /// <summary>
        /// Both containers are built from the same data object; each one reads only the section
        /// named by its own DataKey.
        /// </summary>
        protected override void Import(DData data)
        {
            Teams = AddDContainer(new LegionWarTeamContainer(this, data));
            Points = AddDContainer(new LegionWarPointContainer(this, data));
        }

        /// <summary>
        /// The as cast turns a found entity of another type into null, so callers must check for
        /// null. The same holds for GetPoint.
        /// </summary>
        public LegionWarTeam GetTeam(string guid) => Teams.Query(guid) as LegionWarTeam;

        public LegionWarPoint GetPoint(string guid) => Points.Query(guid) as LegionWarPoint;

        /// <summary>
        /// Walks all points on each call and returns a new list, so a caller may change the list
        /// without touching the container. A legion that holds no point gives an empty list.
        /// </summary>
        public List<LegionWarPoint> GetPoints(string legion) => Points.Values.Cast<LegionWarPoint>().Where(p => p.Legion == legion).ToList();
    }

    /// <summary>
    /// Carries no fields of its own; its data is read and written through the base entity
    /// accessors.
    /// </summary>
    public class LegionWarTeam : AGameplayEntity
    {
        public LegionWarTeam(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
        {
        }
    }

    /// <summary>
    /// Legion is read-only here; it comes from p1 of the point's data.
    /// </summary>
    public class LegionWarPoint : AGameplayEntity
    {
        /// <summary>
        /// The legion holding the point.
        /// </summary>
        public string Legion => GetString("p1");

        public LegionWarPoint(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
        {
        }
    }

    /// <summary>
    /// Creates LegionWarTeam children for the "p1" section.
    /// </summary>
    public class LegionWarTeamContainer : AGameplayContainer
    {
        public override string DataKey => ZoneLegionWar.SaveKey.Teams;

        public LegionWarTeamContainer(DDomain domain, DData db = null) : base(domain, db)
        {
        }

        protected override DEntity DefaultCreateChildEntity(string index, bool isDirty, DData entityDB) => new LegionWarTeam(this, index, entityDB, isDirty);
    }

    /// <summary>
    /// Creates LegionWarPoint children for the "p2" section.
    /// </summary>
    public class LegionWarPointContainer : AGameplayContainer
    {
        public override string DataKey => ZoneLegionWar.SaveKey.Points;

        public LegionWarPointContainer(DDomain domain, DData db = null) : base(domain, db)
        {
        }

        protected override DEntity DefaultCreateChildEntity(string index, bool isDirty, DData entityDB) => new LegionWarPoint(this, index, entityDB, isDirty);
    }
}
