using System.Runtime.CompilerServices;
using ETModel;
using MongoDB.Bson.Serialization.Attributes;

namespace ETHotfix
{
    /// <summary>
    /// 万灯摇曳 - 祈福配置数据类
    /// </summary>
    public class WandengBlessConfig : IConfig
    {
		/// <summary>
		/// [i4#0||||1|False]格子  不要求开放顺序
		/// </summary>
		protected int m_Slot;
		/// <summary>
		/// [i4#0||||1|False]开启天数
		/// </summary>
		protected int m_OpenDay;
		/// <summary>
		/// [i4#0||||1|False]要求等级  账号等级
		/// </summary>
		protected int m_RequireLevel;
		/// <summary>
		/// [s#0||||1|False]名字  展示给玩家看，替代技能名字，使用 LanguageGroup 3000 开始
		/// </summary>
		protected string m_Name;
		/// <summary>
		/// [s#0||||1|False]描述  使用 LanguageGroup 3100 开始
		/// </summary>
		protected string m_Desc;
		/// <summary>
		/// [s#0||||1|False]图标  原技能图标，填气泡图标名称
		/// </summary>
		protected string m_Icon;
		/// <summary>
		/// [b#0||||1|False]附属性卡
		/// </summary>
		protected bool m_IsPlaceholder;
		/// <summary>
		/// [i4#0||||1|False]技能ID  绑定技能，需要在 PerkabilityConfig 中书写技能
		/// </summary>
		protected int m_SkillId;

		/// <summary>
		/// [i4#0||||1|False]格子  不要求开放顺序
		/// </summary>
		public int Slot { get { Initialize(); return m_Slot; } protected set { m_Slot = value; } }	
		/// <summary>
		/// [i4#0||||1|False]开启天数
		/// </summary>
		public int OpenDay { get { Initialize(); return m_OpenDay; } protected set { m_OpenDay = value; } }	
		/// <summary>
		/// [i4#0||||1|False]要求等级  账号等级
		/// </summary>
		public int RequireLevel { get { Initialize(); return m_RequireLevel; } protected set { m_RequireLevel = value; } }	
		/// <summary>
		/// [s#0||||1|False]名字  展示给玩家看，替代技能名字，使用 LanguageGroup 3000 开始
		/// </summary>
		public string Name { get { Initialize(); return m_Name; } protected set { m_Name = value; } }	
		/// <summary>
		/// [s#0||||1|False]描述  使用 LanguageGroup 3100 开始
		/// </summary>
		public string Desc { get { Initialize(); return m_Desc; } protected set { m_Desc = value; } }	
		/// <summary>
		/// [s#0||||1|False]图标  原技能图标，填气泡图标名称
		/// </summary>
		public string Icon { get { Initialize(); return m_Icon; } protected set { m_Icon = value; } }	
		/// <summary>
		/// [b#0||||1|False]附属性卡
		/// </summary>
		public bool IsPlaceholder { get { Initialize(); return m_IsPlaceholder; } protected set { m_IsPlaceholder = value; } }	
		/// <summary>
		/// [i4#0||||1|False]技能ID  绑定技能，需要在 PerkabilityConfig 中书写技能
		/// </summary>
		public int SkillId { get { Initialize(); return m_SkillId; } protected set { m_SkillId = value; } }	

		
        public WandengBlessConfig()
        {
			            // There are no reward columns, so m_HasBonus is false.
			            m_HasBonus = false;		}

		public override bool Initialize()
		{
		    if(m_Initialized) { return false; }
		    // The generated fields are set before base.Initialize runs. Once m_Initialized is
		    // true, later calls return false.
		    InitializeGeneratedFields();
		    return base.Initialize();
		}

        /// <summary>
        /// All values go straight into fields. Calling a getter in here would re-enter Initialize
        /// before the row is marked loaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
        private void InitializeGeneratedFields()
        {
			m_Slot = QueryInt("Slot");
			m_OpenDay = QueryInt("OpenDay");
			m_RequireLevel = QueryInt("RequireLevel");
			m_Name = QueryString("Name");
			m_Desc = QueryString("Desc");
			m_Icon = QueryString("Icon");
			// IsPlaceholder is the only boolean column and is read with QueryBoolean. The other
			// columns use integer or string readers.
			m_IsPlaceholder = QueryBoolean("IsPlaceholder");
			// SkillId is only stored. Nothing in this class checks that the skill exists in
			// PerkabilityConfig.
			m_SkillId = QueryInt("SkillId");
		}
    }
}
