using System.Runtime.CompilerServices;
using ETModel;
using MongoDB.Bson.Serialization.Attributes;

namespace ETHotfix
{
    /// <summary>
    /// 万灯摇曳 - 守军配置数据类
    /// </summary>
    public class WandengGuardConfig : IConfig
    {
		/// <summary>
		/// [i4#0||||1|False]品质
		/// </summary>
		protected int m_Quality;
		/// <summary>
		/// [l#0||||1|False]匹配战力倍率
		/// <para>[1]=1.2 牌组匹配倍率，如果第4个参数是True全部为牌组匹配</para>
		/// <para>[3]=0.4 守护自身倍率  False</para>
		/// </summary>
		protected global::Fix64 m_PowerRate;
		/// <summary>
		/// [l#0||||1|False]匹配误差
		/// </summary>
		protected global::Fix64[] m_MatchErrors;
		/// <summary>
		/// [i4#0||||1|False]守卫布阵编号
		/// </summary>
		protected int[] m_RobotTeamIds;
		/// <summary>
		/// [i4#0||||1|False]奖励*1
		/// </summary>
		protected int m_BonusId1;
		/// <summary>
		/// [i4#0||||1|False]数量*1
		/// </summary>
		protected int m_BonusNum1;
		/// <summary>
		/// [i4#0||||1|False]完成贡献度
		/// </summary>
		protected int m_Contribution;

		/// <summary>
		/// [i4#0||||1|False]品质
		/// </summary>
		public int Quality { get { Initialize(); return m_Quality; } protected set { m_Quality = value; } }	
		/// <summary>
		/// [l#0||||1|False]匹配战力倍率
		/// <para>[1]=1.2 牌组匹配倍率，如果第4个参数是True全部为牌组匹配</para>
		/// <para>[3]=0.4 守护自身倍率  False</para>
		/// </summary>
		public global::Fix64 PowerRate { get { Initialize(); return m_PowerRate; } protected set { m_PowerRate = value; } }	
		/// <summary>
		/// [l#0||||1|False]匹配误差
		/// </summary>
		public global::Fix64[] MatchErrors { get { Initialize(); return m_MatchErrors; } protected set { m_MatchErrors = value; } }	
		/// <summary>
		/// [i4#0||||1|False]守卫布阵编号
		/// </summary>
		public int[] RobotTeamIds { get { Initialize(); return m_RobotTeamIds; } protected set { m_RobotTeamIds = value; } }	
		/// <summary>
		/// [i4#0||||1|False]奖励*1
		/// </summary>
		public int BonusId1 { get { Initialize(); return m_BonusId1; } protected set { m_BonusId1 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]数量*1
		/// </summary>
		public int BonusNum1 { get { Initialize(); return m_BonusNum1; } protected set { m_BonusNum1 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]完成贡献度
		/// </summary>
		public int Contribution { get { Initialize(); return m_Contribution; } protected set { m_Contribution = value; } }	

		
        public WandengGuardConfig()
        {
			            // Carries a reward pair, so m_HasBonus is true.
			            m_HasBonus = true;		}

		public override bool Initialize()
		{
		    if(m_Initialized) { return false; }
		    // Fields are loaded before base.Initialize. Once m_Initialized is set, further calls
		    // return false.
		    InitializeGeneratedFields();
		    return base.Initialize();
		}

        /// <summary>
        /// Only fields are written here. Reading a getter would call Initialize again before
        /// loading completes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
        private void InitializeGeneratedFields()
        {
			m_Quality = QueryInt("Quality");
			// PowerRate and MatchErrors are Fix64, so they go through the Fix64 readers rather
			// than the integer ones.
			m_PowerRate = QueryFix64("PowerRate");
			m_MatchErrors = QueryFix64ArrayS("MatchErrors");
			// RobotTeamIds and MatchErrors are independent arrays, and nothing here relates their
			// lengths. The getters return the stored arrays, not copies.
			m_RobotTeamIds = QueryIntArrayS("RobotTeamIds");
			m_BonusId1 = QueryInt("BonusId1");
			m_BonusNum1 = QueryInt("BonusNum1");
			m_Contribution = QueryInt("Contribution");
		}
    }
}
