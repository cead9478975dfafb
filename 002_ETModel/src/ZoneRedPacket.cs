namespace ETModel
{
    /// <summary>
    /// 跨服红包 of a zone. Its component keeps and disposes it; no job reads a section of it yet.
    /// </summary>
    public class ZoneRedPacket : ZoneGameplayDomain
    {
        protected override string[] DataKeys => Array.Empty<string>();

        public ZoneRedPacket() : base(nameof(ZoneRedPacket))
        {
        }

        protected override void Import(DData data)
        {
        }
    }
}
