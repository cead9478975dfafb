namespace ETModel
{
    /// <summary>
    /// 众神之域 regions by Id (partid): Seats ranked seats, first held by robots whose power is
    /// RobotPower times (Seats + 1 - rank); the bonus pays the host for each blessing.
    /// </summary>
    public class GodRegionConfig : IConfig
    {
        public int Seats => QueryInt("Seats");

        public long RobotPower => QueryLong("RobotPower");

        public GodRegionConfig()
        {
            m_HasBonus = true;
        }
    }

    [ConfigAttribute(-1073741568)]
    public class GodRegionConfigCategory : ACategory<GodRegionConfig>
    {
        public static GodRegionConfigCategory Instance;

        public override Type ConfigType => typeof(GodRegionConfig);

        public override string ConfigFile => "GodRegionConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}
