using System.Runtime.CompilerServices;
using ETModel;
using MongoDB.Bson.Serialization.Attributes;

namespace ETHotfix
{
    /// <summary>
    /// 机甲大战 - 英雄配置数据类
    /// </summary>
    public class VoidClashHeroConfig : IConfig
    {
		/// <summary>
		/// [i4#0|2||]英雄ID
		/// <para>[0]=1 固定队伍顺序前排</para>
		/// <para>[1]=0 固定队伍顺序中排</para>
		/// <para>[2]=4 固定队伍顺序后排</para>
		/// </summary>
		protected int[] m_Heros;
		/// <summary>
		/// [i4#0|2||]英雄ID
		/// <para>[0]=1 固定队伍顺序前排</para>
		/// <para>[1]=0 固定队伍顺序中排</para>
		/// <para>[2]=4 固定队伍顺序后排</para>
		/// </summary>
		public int[] Heros { get { Initialize(); return m_Heros; } protected set { m_Heros = value; } }	

		
        public VoidClashHeroConfig()
        {
			            m_HasBonus = false;		}

		public override bool Initialize()
		{
		    // Once m_Initialized is true, further calls return false and leave the loaded array as
		    // it is.
		    if(m_Initialized) { return false; }
		    InitializeGeneratedFields();
		    return base.Initialize();
		}

        /// <summary>
        /// Setters only store, so the assignment below never re-enters Initialize. Reading any
        /// getter inside this method would call Initialize again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
        private void InitializeGeneratedFields()
        {
			// The getter hands out this same array, so a caller writing into it changes the lineup
			// for every reader.
			Heros = QueryIntArrayS("Heros");
		}
    }
}
