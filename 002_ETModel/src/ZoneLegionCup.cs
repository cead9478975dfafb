namespace ETModel
{
    /// <summary>
    /// 军团杯赛 of a zone. Its component keeps and disposes it; no job reads a section of it yet.
    /// </summary>
    public class ZoneLegionCup : ZoneGameplayDomain
    {
        protected override string[] DataKeys => Array.Empty<string>();

        public ZoneLegionCup() : base(nameof(ZoneLegionCup))
        {
        }

        protected override void Import(DData data)
        {
        }
    }
}
