using System.Runtime.CompilerServices;
using ETModel;
using MongoDB.Bson.Serialization.Attributes;

namespace ETHotfix
{
    /// <summary>
    /// 万灯摇曳 - 个人排行奖励配置数据类
    /// </summary>
    public class WandengPlayerRankConfig : RankBonusConfig
    {
		/// <summary>
		/// [i4#0||||1|False]分组
		/// </summary>
		protected int m_Group;
		/// <summary>
		/// [i4#0||||1|False]排名区间
		/// </summary>
		protected int m_Max;
		/// <summary>
		/// [i4#0||||1|False]排名区间
		/// </summary>
		protected int m_Min;
		/// <summary>
		/// [i4#0||||1|False]奖励ID
		/// </summary>
		protected int m_BonusId1;
		/// <summary>
		/// [i4#0||||1|False]物品数量
		/// </summary>
		protected int m_BonusNum1;
		/// <summary>
		/// [i4#0||||1|False]奖励ID
		/// </summary>
		protected int m_BonusId2;
		/// <summary>
		/// [i4#0||||1|False]物品数量
		/// </summary>
		protected int m_BonusNum2;
		/// <summary>
		/// [i4#0||||1|False]奖励ID
		/// </summary>
		protected int m_BonusId3;
		/// <summary>
		/// [i4#0||||1|False]物品数量
		/// </summary>
		protected int m_BonusNum3;
		/// <summary>
		/// [i4#0||||1|False]奖励ID
		/// </summary>
		protected int m_BonusId4;
		/// <summary>
		/// [i4#0||||1|False]物品数量
		/// </summary>
		protected int m_BonusNum4;
		/// <summary>
		/// [i4#0||||1|False]奖励ID
		/// </summary>
		protected int m_BonusId5;
		/// <summary>
		/// [i4#0||||1|False]物品数量
		/// </summary>
		protected int m_BonusNum5;

		/// <summary>
		/// [i4#0||||1|False]分组
		/// </summary>
		public override int Group { get { Initialize(); return m_Group; } protected set { m_Group = value; } }	
		/// <summary>
		/// [i4#0||||1|False]排名区间
		/// </summary>
		public override int Max { get { Initialize(); return m_Max; } protected set { m_Max = value; } }	
		/// <summary>
		/// [i4#0||||1|False]排名区间
		/// </summary>
		public override int Min { get { Initialize(); return m_Min; } protected set { m_Min = value; } }	
		/// <summary>
		/// [i4#0||||1|False]奖励ID
		/// </summary>
		public int BonusId1 { get { Initialize(); return m_BonusId1; } protected set { m_BonusId1 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]物品数量
		/// </summary>
		public int BonusNum1 { get { Initialize(); return m_BonusNum1; } protected set { m_BonusNum1 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]奖励ID
		/// </summary>
		public int BonusId2 { get { Initialize(); return m_BonusId2; } protected set { m_BonusId2 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]物品数量
		/// </summary>
		public int BonusNum2 { get { Initialize(); return m_BonusNum2; } protected set { m_BonusNum2 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]奖励ID
		/// </summary>
		public int BonusId3 { get { Initialize(); return m_BonusId3; } protected set { m_BonusId3 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]物品数量
		/// </summary>
		public int BonusNum3 { get { Initialize(); return m_BonusNum3; } protected set { m_BonusNum3 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]奖励ID
		/// </summary>
		public int BonusId4 { get { Initialize(); return m_BonusId4; } protected set { m_BonusId4 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]物品数量
		/// </summary>
		public int BonusNum4 { get { Initialize(); return m_BonusNum4; } protected set { m_BonusNum4 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]奖励ID
		/// </summary>
		public int BonusId5 { get { Initialize(); return m_BonusId5; } protected set { m_BonusId5 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]物品数量
		/// </summary>
		public int BonusNum5 { get { Initialize(); return m_BonusNum5; } protected set { m_BonusNum5 = value; } }	

		
        public WandengPlayerRankConfig()
        {
			            // Five reward pairs are present, so m_HasBonus is true.
			            m_HasBonus = true;		}

		public override bool Initialize()
		{
		    if(m_Initialized) { return false; }
		    // Fields load before base.Initialize runs. Once m_Initialized is true, further calls
		    // return false at once.
		    InitializeGeneratedFields();
		    return base.Initialize();
		}

        /// <summary>
        /// Only setters and field writes appear here, and neither calls Initialize. Reading a
        /// getter in this method would re-enter it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
        private void InitializeGeneratedFields()
        {
			// Group, Max and Min override RankBonusConfig members. Base-type code reading them
			// through those members triggers this load.
			Group = QueryInt("Group");
			// Max and Min carry the same sheet description, so only the column name tells the two
			// bounds apart.
			Max = QueryInt("Max");
			Min = QueryInt("Min");
			// Reward slots 1 to 5 are read pairwise, Id before Num. Adding a slot means a new
			// field, getter and query line.
			m_BonusId1 = QueryInt("BonusId1");
			m_BonusNum1 = QueryInt("BonusNum1");
			m_BonusId2 = QueryInt("BonusId2");
			m_BonusNum2 = QueryInt("BonusNum2");
			m_BonusId3 = QueryInt("BonusId3");
			m_BonusNum3 = QueryInt("BonusNum3");
			m_BonusId4 = QueryInt("BonusId4");
			m_BonusNum4 = QueryInt("BonusNum4");
			m_BonusId5 = QueryInt("BonusId5");
			m_BonusNum5 = QueryInt("BonusNum5");
		}
    }
}
