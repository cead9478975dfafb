/*
 * Holds one level row and loads it lazily. Every getter calls Initialize first. On the first call
 * InitializeGeneratedFields copies six columns, including the enemy team and power arrays, before
 * base.Initialize runs. After that the m_Initialized guard makes each call return false and the
 * cached values are served.
 */
using System.Runtime.CompilerServices;
using ETModel;
using MongoDB.Bson.Serialization.Attributes;

namespace ETHotfix
{
    /// <summary>
    /// 万灯摇曳 - 关卡配置数据类
    /// </summary>
    public class WandengLevelConfig : ThemeConfig
    {
		/// <summary>
		/// [i4#0||||1|False]寄存代码，可以标注编辑器分类，读取时无视该杯奖励
		/// </summary>
		protected int m_Loops;
		/// <summary>
		/// [i4#0||||1|False]关卡编号
		/// </summary>
		protected int m_No;
		/// <summary>
		/// [i4#0||||1|False]阶段
		/// </summary>
		protected int m_Stage;
		/// <summary>
		/// [l#0||||1|False]推荐战力
		/// </summary>
		protected long m_RecommendPower;
		/// <summary>
		/// [i4#0||||1|False]对应的敌方布阵
		/// </summary>
		protected int[] m_EnemyTeamIds;
		/// <summary>
		/// [l#0||||1|False]降序战力将从classic前3个读出，如果没有就是1000,800,600
		/// </summary>
		protected long[] m_EnemyPowers;

		/// <summary>
		/// [i4#0||||1|False]寄存代码，可以标注编辑器分类，读取时无视该杯奖励
		/// </summary>
		public override int Loops { get { Initialize(); return m_Loops; } protected set { m_Loops = value; } }	
		/// <summary>
		/// [i4#0||||1|False]关卡编号
		/// </summary>
		public override int No { get { Initialize(); return m_No; } protected set { m_No = value; } }	
		/// <summary>
		/// [i4#0||||1|False]阶段
		/// </summary>
		public int Stage { get { Initialize(); return m_Stage; } protected set { m_Stage = value; } }	
		/// <summary>
		/// [l#0||||1|False]推荐战力
		/// </summary>
		public long RecommendPower { get { Initialize(); return m_RecommendPower; } protected set { m_RecommendPower = value; } }	
		/// <summary>
		/// [i4#0||||1|False]对应的敌方布阵
		/// </summary>
		public int[] EnemyTeamIds { get { Initialize(); return m_EnemyTeamIds; } protected set { m_EnemyTeamIds = value; } }	
		/// <summary>
		/// [l#0||||1|False]降序战力将从classic前3个读出，如果没有就是1000,800,600
		/// </summary>
		public long[] EnemyPowers { get { Initialize(); return m_EnemyPowers; } protected set { m_EnemyPowers = value; } }	

		
        public WandengLevelConfig()
        {
			            // false means this row has no bonus columns, unlike the box and task rows.
			            m_HasBonus = false;		}

		public override bool Initialize()
		{
		    // Once initialized, nothing is read again, so values stay fixed for the row's
		    // lifetime.
		    if(m_Initialized) { return false; }
		    // Fields are filled before base.Initialize so that base logic sees Loops and No
		    // already set.
		    InitializeGeneratedFields();
		    return base.Initialize();
		}

        /// <summary>
        /// NoOptimization and NoInlining keep this a separate, unoptimized call from Initialize.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
        private void InitializeGeneratedFields()
        {
			// Loops and No go through their override setters, which only store the backing field,
			// so there is no recursion into Initialize.
			Loops = QueryInt("Loops");
			No = QueryInt("No");
			m_Stage = QueryInt("Stage");
			// Read as long, so recommended power may exceed the int range.
			m_RecommendPower = QueryLong("RecommendPower");
			m_EnemyTeamIds = QueryIntArrayS("EnemyTeamIds");
			// The two arrays are read independently, so nothing here forces EnemyTeamIds and
			// EnemyPowers to have equal length.
			m_EnemyPowers = QueryLongArrayS("EnemyPowers");
		}
    }
}
