namespace ETModel
{
    /// <summary>
    /// 一骑当先: a ladder of the same shape as 跨服天梯's, stored as "ZoneDestinyArena:{id}:{p1,p2}".
    /// A member also keeps its battle reports (newest first) under "r" and the settlement whose
    /// sweep it took under "s".
    /// </summary>
    public class ZoneDestinyArena : ZoneDan
    {
        public ZoneDestinyArena() : base(nameof(ZoneDestinyArena))
        {
        }
    }
}
