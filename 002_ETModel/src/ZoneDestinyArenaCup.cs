namespace ETModel
{
    /// <summary>
    /// 天神异域杯: a cup of the same shape as 全服杯赛's, stored as "ZoneDestinyArenaCup:{id}:{p1..p4}".
    /// </summary>
    public class ZoneDestinyArenaCup : ZoneCup
    {
        public ZoneDestinyArenaCup() : base(nameof(ZoneDestinyArenaCup))
        {
        }
    }
}
