/*
 * Stores one 战纹 cup entrant as a container entity whose index is its guid, with its slot number,
 * score, team, win count and opponent kept under short keys.
 */
namespace ETModel
{
    /// <summary>
    /// 战纹玩家
    /// </summary>
    public class ZoneCupMember : AGameplayEntity
    {
        public string Guid => m_Index;

        /// <summary>
        /// 1-based slot that ZoneCupMemberContainer uses to index its Members array.
        /// </summary>
        public int No
        {
            get => GetInt("p1");
            set => SetInt("p1", value);
        }

        public int Score
        {
            get => GetInt("p2");
            set => SetInt("p2", value);
        }

        public DData Team
        {
            get => GetData("p3");
            set => SetData("p3", value);
        }

        public int WinTimes
        {
            get => GetInt("p4");
            set => SetInt("p4", value);
        }

        public int Opponent
        {
            get => GetInt("p5");
            set => SetInt("p5", value);
        }

        public ZoneCupMember(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
        {
        }
    }
}
