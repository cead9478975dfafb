/*
 * Holds one lucky-box row and loads it lazily. Each public getter first calls Initialize. The
 * first call copies five columns into the backing fields through QueryInt and then defers to the
 * base Initialize. Later calls return false at the m_Initialized check without reading again, so
 * callers can use any getter in any order without setup.
 */
using System.Runtime.CompilerServices;
using ETModel;
using MongoDB.Bson.Serialization.Attributes;

namespace ETHotfix
{
    /// <summary>
    /// 万灯摇曳 - 幸运宝箱配置数据类
    /// </summary>
    public class WandengBoxConfig : IConfig
    {
		/// <summary>
		/// [i4#0||||1|False]品质分割线
		/// </summary>
		protected int m_Quality;
		/// <summary>
		/// [i4#0||||1|False]贡献度需求
		/// </summary>
		protected int m_NeedContribution;
		/// <summary>
		/// [i4#0||||1|False]权重
		/// </summary>
		protected int m_Weight;
		/// <summary>
		/// [i4#0||||1|False]奖励物品ID
		/// </summary>
		protected int m_BonusId1;
		/// <summary>
		/// [i4#0||||1|False]数量
		/// </summary>
		protected int m_BonusNum1;

		/// <summary>
		/// [i4#0||||1|False]品质分割线
		/// </summary>
		public int Quality { get { Initialize(); return m_Quality; } protected set { m_Quality = value; } }	
		/// <summary>
		/// [i4#0||||1|False]贡献度需求
		/// </summary>
		public int NeedContribution { get { Initialize(); return m_NeedContribution; } protected set { m_NeedContribution = value; } }	
		/// <summary>
		/// [i4#0||||1|False]权重
		/// </summary>
		public int Weight { get { Initialize(); return m_Weight; } protected set { m_Weight = value; } }	
		/// <summary>
		/// [i4#0||||1|False]奖励物品ID
		/// </summary>
		public int BonusId1 { get { Initialize(); return m_BonusId1; } protected set { m_BonusId1 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]数量
		/// </summary>
		public int BonusNum1 { get { Initialize(); return m_BonusNum1; } protected set { m_BonusNum1 = value; } }	

		
        public WandengBoxConfig()
        {
			            // true marks this row type as carrying bonus columns, here the
			            // BonusId1/BonusNum1 pair.
			            m_HasBonus = true;		}

		public override bool Initialize()
		{
		    // Guard against reading twice. Once the flag is set, getters return the cached values
		    // and this method returns false.
		    if(m_Initialized) { return false; }
		    // The columns are copied before base.Initialize runs, so base logic sees filled
		    // fields.
		    InitializeGeneratedFields();
		    return base.Initialize();
		}

        /// <summary>
        /// NoOptimization and NoInlining keep this as its own unoptimized method rather than folded
        /// into Initialize.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
        private void InitializeGeneratedFields()
        {
			// The code writes the backing fields directly; reading through the getters here would
			// call back into Initialize.
			m_Quality = QueryInt("Quality");
			m_NeedContribution = QueryInt("NeedContribution");
			m_Weight = QueryInt("Weight");
			m_BonusId1 = QueryInt("BonusId1");
			m_BonusNum1 = QueryInt("BonusNum1");
		}
    }
}
