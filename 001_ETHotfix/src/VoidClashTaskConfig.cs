using System.Runtime.CompilerServices;
using ETModel;
using MongoDB.Bson.Serialization.Attributes;

namespace ETHotfix
{
    /// <summary>
    /// 机甲大战 - 任务配置数据类
    /// </summary>
    public class VoidClashTaskConfig : ThemeTaskConfig
    {
		/// <summary>
		/// [i4#0||||1|False]分组
		/// <para>[0]=1 1:2:2:1:2:3/星龙塔:机甲卡:狩猎:机甲卡:星龙塔:主线</para>
		/// <para>[1]=2 2:2:1:2:1:3/赛季:赛季:嗜血之手:赛季:嗜血之手:主线</para>
		/// <para>[2]=100 1:2:2:3/狩猎:机甲卡:星龙塔:主线</para>
		/// <para>[3]=3 1:2:2:1:2:3/狩猎:机甲卡:星龙塔:机甲卡:星龙塔:主线</para>
		/// </summary>
		protected int m_Group;
		/// <summary>
		/// [i4#0||||1|False]TaskId 构成规则 代码.No(000)，如 2199023255581
		/// </summary>
		protected int m_TaskId;
		/// <summary>
		/// [i4#0||||1|False]目標
		/// </summary>
		protected int m_Cond;
		/// <summary>
		/// [i4#0||||1|False]奖励*1
		/// </summary>
		protected int m_BonusId1;
		/// <summary>
		/// [i4#0||||1|False]数量*1
		/// </summary>
		protected int m_BonusNum1;
		/// <summary>
		/// [i4#0||||1|False]奖励*2
		/// </summary>
		protected int m_BonusId2;
		/// <summary>
		/// [i4#0||||1|False]奖励*2
		/// </summary>
		protected int m_BonusNum2;
		/// <summary>
		/// [i4#0||||1|False]奖励*3
		/// </summary>
		protected int m_BonusId3;
		/// <summary>
		/// [i4#0||||1|False]奖励*3
		/// </summary>
		protected int m_BonusNum3;
		/// <summary>
		/// [i4#0||||1|False]重置类型
		/// </summary>
		protected int m_Reset;
		/// <summary>
		/// [i4#0||||1|False]子任务
		/// </summary>
		protected int m_SubId;

		/// <summary>
		/// [i4#0||||1|False]分组
		/// <para>[0]=1 1:2:2:1:2:3/星龙塔:机甲卡:狩猎:机甲卡:星龙塔:主线</para>
		/// <para>[1]=2 2:2:1:2:1:3/赛季:赛季:嗜血之手:赛季:嗜血之手:主线</para>
		/// <para>[2]=100 1:2:2:3/狩猎:机甲卡:星龙塔:主线</para>
		/// <para>[3]=3 1:2:2:1:2:3/狩猎:机甲卡:星龙塔:机甲卡:星龙塔:主线</para>
		/// </summary>
		public override int Group { get { Initialize(); return m_Group; } protected set { m_Group = value; } }	
		/// <summary>
		/// [i4#0||||1|False]TaskId 构成规则 代码.No(000)，如 2199023255581
		/// </summary>
		public override int TaskId { get { Initialize(); return m_TaskId; } protected set { m_TaskId = value; } }	
		/// <summary>
		/// [i4#0||||1|False]目標
		/// </summary>
		public override int Cond { get { Initialize(); return m_Cond; } protected set { m_Cond = value; } }	
		/// <summary>
		/// [i4#0||||1|False]奖励*1
		/// </summary>
		public int BonusId1 { get { Initialize(); return m_BonusId1; } protected set { m_BonusId1 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]数量*1
		/// </summary>
		public int BonusNum1 { get { Initialize(); return m_BonusNum1; } protected set { m_BonusNum1 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]奖励*2
		/// </summary>
		public int BonusId2 { get { Initialize(); return m_BonusId2; } protected set { m_BonusId2 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]奖励*2
		/// </summary>
		public int BonusNum2 { get { Initialize(); return m_BonusNum2; } protected set { m_BonusNum2 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]奖励*3
		/// </summary>
		public int BonusId3 { get { Initialize(); return m_BonusId3; } protected set { m_BonusId3 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]奖励*3
		/// </summary>
		public int BonusNum3 { get { Initialize(); return m_BonusNum3; } protected set { m_BonusNum3 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]重置类型
		/// </summary>
		public override int Reset { get { Initialize(); return m_Reset; } protected set { m_Reset = value; } }	
		/// <summary>
		/// [i4#0||||1|False]子任务
		/// </summary>
		public int SubId { get { Initialize(); return m_SubId; } protected set { m_SubId = value; } }	

		
        public VoidClashTaskConfig()
        {
			            // Three reward pairs are present, so m_HasBonus is true.
			            m_HasBonus = true;		}

		public override bool Initialize()
		{
		    // After m_Initialized becomes true, calls return false at once without querying the
		    // row again.
		    if(m_Initialized) { return false; }
		    InitializeGeneratedFields();
		    return base.Initialize();
		}

        /// <summary>
        /// Setters and direct field writes both only store, so neither re-enters Initialize.
        /// Reading a getter here would call Initialize again before loading finishes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
        private void InitializeGeneratedFields()
        {
			// Group, TaskId, Cond and Reset override ThemeTaskConfig members, so base-class code
			// reading them also triggers this lazy load.
			Group = QueryInt("Group");
			TaskId = QueryInt("TaskId");
			Cond = QueryInt("Cond");
			// Reward slots are read as Id then Num for slots 1 to 3. Adding a slot takes a field,
			// a getter and a query line here.
			m_BonusId1 = QueryInt("BonusId1");
			m_BonusNum1 = QueryInt("BonusNum1");
			m_BonusId2 = QueryInt("BonusId2");
			m_BonusNum2 = QueryInt("BonusNum2");
			m_BonusId3 = QueryInt("BonusId3");
			m_BonusNum3 = QueryInt("BonusNum3");
			Reset = QueryInt("Reset");
			// SubId belongs to this class only and is stored straight into its field.
			m_SubId = QueryInt("SubId");
		}
    }
}
