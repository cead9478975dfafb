/*
 * Stores a cup's vote matches as ZoneCupMatch entities keyed by KEY(round), so each round holds at
 * most one match. AddMatch creates an entry through New with the given data.
 */
namespace ETModel
{
    /// <summary>
    /// 战纹对战容器
    /// </summary>
    public class ZoneCupMatchContainer : AGameplayContainer
    {
        public override string DataKey => ZoneCup.SaveKey.VoteMatchs;

        public ZoneCupMatchContainer(DDomain domain, DData db = null)
            : base(domain, db) { }

        protected override DEntity DefaultCreateChildEntity(string index, bool isDirty, DData entityDB)
        {
            return new ZoneCupMatch(this, index, entityDB, isDirty);
        }

        public ZoneCupMatch GetMatch(int round)
        {
            return Query(KEY(round)) as ZoneCupMatch;
        }

        public ZoneCupMatch AddMatch(int round, DData data)
        {
            return New(KEY(round), data) as ZoneCupMatch;
        }
    }
}
