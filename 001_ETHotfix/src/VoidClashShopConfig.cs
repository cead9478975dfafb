using System.Runtime.CompilerServices;
using ETModel;
using MongoDB.Bson.Serialization.Attributes;

namespace ETHotfix
{
    /// <summary>
    /// 机甲大战 - 商店配置数据类
    /// </summary>
    public class VoidClashShopConfig : ThemeConfig
    {
		/// <summary>
		/// [i4#0||||1|False]商品ID
		/// </summary>
		protected int m_No;
		/// <summary>
		/// [i4#0||||1|False]寄存代码，可以标注编辑器分类，读取时无视该杯奖励
		/// <para>[0]=0 1:1/橙:紫</para>
		/// <para>[1]=3 1:4/橙:紫</para>
		/// <para>[2]=5 1:6</para>
		/// </summary>
		protected int m_Loops;
		/// <summary>
		/// [i4#0||||1|False]限时类型
		/// </summary>
		protected int m_BuyLimet;
		/// <summary>
		/// [i4#0||||1|False]限时数量
		/// </summary>
		protected int m_BuyLimetValue;
		/// <summary>
		/// [i4#0||||1|False]价值
		/// </summary>
		protected int m_Worth;
		/// <summary>
		/// [i4#0||||1|False]重置类型
		/// </summary>
		protected int m_Reset;
		/// <summary>
		/// [i4#0||||1|False]关联条件
		/// </summary>
		protected int m_Cond;
		/// <summary>
		/// [s#0||||1|False]图标替换成什么
		/// </summary>
		protected string m_Icon;
		/// <summary>
		/// [i4#0||||1|False]消耗物品
		/// </summary>
		protected int[] m_CostItems;
		/// <summary>
		/// [i4#0||||1|False]消耗数量
		/// </summary>
		protected int[] m_CostNums;
		/// <summary>
		/// [i4#0||||1|False]奖励ID*1
		/// </summary>
		protected int m_BonusId1;
		/// <summary>
		/// [i4#0||||1|False]奖励数量*1
		/// </summary>
		protected int m_BonusNum1;

		/// <summary>
		/// [i4#0||||1|False]商品ID
		/// </summary>
		public override int No { get { Initialize(); return m_No; } protected set { m_No = value; } }
		/// <summary>
		/// [i4#0||||1|False]寄存代码，可以标注编辑器分类，读取时无视该杯奖励
		/// <para>[0]=0 1:1/橙:紫</para>
		/// <para>[1]=3 1:4/橙:紫</para>
		/// <para>[2]=5 1:6</para>
		/// </summary>
		public override int Loops { get { Initialize(); return m_Loops; } protected set { m_Loops = value; } }	
		/// <summary>
		/// [i4#0||||1|False]限时类型
		/// </summary>
		public int BuyLimet { get { Initialize(); return m_BuyLimet; } protected set { m_BuyLimet = value; } }	
		/// <summary>
		/// [i4#0||||1|False]限时数量
		/// </summary>
		public int BuyLimetValue { get { Initialize(); return m_BuyLimetValue; } protected set { m_BuyLimetValue = value; } }	
		/// <summary>
		/// [i4#0||||1|False]价值
		/// </summary>
		public override int Worth { get { Initialize(); return m_Worth; } protected set { m_Worth = value; } }	
		/// <summary>
		/// [i4#0||||1|False]重置类型
		/// </summary>
		public override int Reset { get { Initialize(); return m_Reset; } protected set { m_Reset = value; } }	
		/// <summary>
		/// [i4#0||||1|False]关联条件
		/// </summary>
		public override int Cond { get { Initialize(); return m_Cond; } protected set { m_Cond = value; } }	
		/// <summary>
		/// [s#0||||1|False]图标替换成什么
		/// </summary>
		public override string Icon { get { Initialize(); return m_Icon; } protected set { m_Icon = value; } }	
		/// <summary>
		/// [i4#0||||1|False]消耗物品
		/// </summary>
		public override int[] CostItems { get { Initialize(); return m_CostItems; } protected set { m_CostItems = value; } }	
		/// <summary>
		/// [i4#0||||1|False]消耗数量
		/// </summary>
		public override int[] CostNums { get { Initialize(); return m_CostNums; } protected set { m_CostNums = value; } }	
		/// <summary>
		/// [i4#0||||1|False]奖励ID*1
		/// </summary>
		public int BonusId1 { get { Initialize(); return m_BonusId1; } protected set { m_BonusId1 = value; } }	
		/// <summary>
		/// [i4#0||||1|False]奖励数量*1
		/// </summary>
		public int BonusNum1 { get { Initialize(); return m_BonusNum1; } protected set { m_BonusNum1 = value; } }	

		
        public VoidClashShopConfig()
        {
			            // This row carries BonusId1 and BonusNum1, so m_HasBonus is true.
			            m_HasBonus = true;		}

		public override bool Initialize()
		{
		    if(m_Initialized) { return false; }
		    // The fields are filled before base.Initialize runs, so they are already set by the
		    // time the base step executes.
		    InitializeGeneratedFields();
		    return base.Initialize();
		}

        /// <summary>
        /// Every line below either calls a setter or writes a field, and both only store. Never
        /// read a getter in here, because each getter calls Initialize before the row counts as
        /// loaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
        private void InitializeGeneratedFields()
        {
			// No, Loops, Worth, Reset, Cond, Icon, CostItems and CostNums override ThemeConfig
			// members. Base-class code reading them through those members also triggers this load.
			No = QueryInt("No");
			Loops = QueryInt("Loops");
			// BuyLimet, BuyLimetValue and the bonus pair exist only on this class and are reached
			// only through its own getters.
			m_BuyLimet = QueryInt("BuyLimet");
			m_BuyLimetValue = QueryInt("BuyLimetValue");
			Worth = QueryInt("Worth");
			Reset = QueryInt("Reset");
			Cond = QueryInt("Cond");
			Icon = QueryString("Icon");
			// CostItems and CostNums are two arrays read independently. Nothing here pairs their
			// entries or checks that their lengths match. Callers get the stored arrays
			// themselves, not copies.
			CostItems = QueryIntArrayS("CostItems");
			CostNums = QueryIntArrayS("CostNums");
			m_BonusId1 = QueryInt("BonusId1");
			m_BonusNum1 = QueryInt("BonusNum1");
		}
    }
}
