/*
 * Stores one 战纹 vote match as a container entity: a version, two players' guids and teams, a seed,
 * the winner and each side's vote count. Each property reads and writes one short key in the
 * entity's data, and a new entity starts from the given DData.
 */
namespace ETModel
{
    /// <summary>
    /// 战纹对战
    /// </summary>
    public class ZoneCupMatch : AGameplayEntity
    {
        /// <summary>
        /// 设计问题，数据可能由于程序BUG出错
        /// </summary>
        public int Version
        {
            get => GetInt("ver");
            set => SetInt("ver", value);
        }

        /// <summary>
        /// 玩家GUID1
        /// </summary>
        public string Guid1
        {
            get => GetString("p1");
            set => SetString("p1", value);
        }

        /// <summary>
        /// 玩家队伍1
        /// </summary>
        public DData Team1
        {
            get => GetData("p2");
            set => SetData("p2", value);
        }

        public string Guid2
        {
            get => GetString("p3");
            set => SetString("p3", value);
        }

        public DData Team2
        {
            get => GetData("p4");
            set => SetData("p4", value);
        }

        public long Seed
        {
            get => GetLong("p5");
            set => SetLong("p5", value);
        }

        public int Winner
        {
            get => GetInt("p6");
            set => SetInt("p6", value);
        }

        public int Vote1
        {
            get => GetInt("p7");
            set => SetInt("p7", value);
        }

        public int Vote2
        {
            get => GetInt("p8");
            set => SetInt("p8", value);
        }

        public ZoneCupMatch(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
        {
        }
    }
}
