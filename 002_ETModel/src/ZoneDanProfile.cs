namespace ETModel
{
    /// <summary>
    /// 段位概况
    /// </summary>
    public class ZoneDanProfile : AGameplayObject
    {
        public override string DataKey => ZoneDan.SaveKey.Profile;

        /// <summary>
        /// The time of the last daily settlement, whose ranks the daily reward pays.
        /// </summary>
        public long Version
        {
            get => GetLong("p1");
            set => SetLong("p1", value);
        }

        public ZoneDanProfile(DDomain domain, DData db = null) : base(domain, db)
        {
        }
    }
}
