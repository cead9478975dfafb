namespace ETModel
{
    /// <summary>
    /// 黑洞界主界 of a zone. Its component keeps and disposes it; no job reads a section of it yet.
    /// </summary>
    public class ZoneWorld : ZoneGameplayDomain
    {
        protected override string[] DataKeys => Array.Empty<string>();

        public ZoneWorld() : base(nameof(ZoneWorld))
        {
        }

        protected override void Import(DData data)
        {
        }
    }
}
