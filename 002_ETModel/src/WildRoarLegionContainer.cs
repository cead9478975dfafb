/*
 * Stores a domain's 迷踪兽 legions under the legions save key and creates each child as a
 * WildRoarLegion. Lookups are by guid. InitLegionData resets every legion for a new run, and
 * GetLegionTopOne picks the legion furthest ahead at a given time, using each legion's
 * GetDistance.
 */
namespace ETModel
{
    /// <summary>
    /// 迷踪兽战团容器
    /// </summary>
    public class WildRoarLegionContainer : AGameplayContainer
    {
        public override string DataKey => WildRoarData.SaveKey.Legions;

        public WildRoarLegionContainer(DDomain domain, DData db = null) : base(domain, db)
        {
        }

        protected override DEntity DefaultCreateChildEntity(string index, bool isDirty, DData entityDB)
        {
            return new WildRoarLegion(this, index, entityDB, isDirty);
        }

        public WildRoarLegion GetLegion(string guid)
        {
            return Query(guid) as WildRoarLegion;
        }

        public override void Clear()
        {
            base.Clear();
        }

        /// <summary>
        /// 初始化战团
        /// </summary>
        public void InitLegionData(long startTime)
        {
            if (Count > 0)
                foreach (WildRoarLegion item in Values) item.InitLegionData(startTime);
        }

        /// <summary>
        /// 获取指定时间距离领先的战团
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public WildRoarLegion GetLegionTopOne(long time)
        {
            WildRoarLegion first = null;
            Fix64 max = 0;
            foreach (WildRoarLegion legion in Values)
            {
                Fix64 dis = legion.GetDistance(time);
                // Only a strictly greater distance replaces the leader, so on a tie the legion
                // seen first stays. An empty container returns null.
                if (first == null || max < dis)
                {
                    first = legion;
                    max = dis;
                }
            }
            return first;
        }
    }
}
