/*
 * Keeps the registry of live battles, hands out their ids and routes battle creation and ending to
 * the server battle process. Awake must run first, since it builds the maps, the id generator and
 * the process that every other method uses. CreateBattle reserves an id, initializes the battle
 * and records it in m_Battles and m_BattleIds. Update scans that list every few seconds for
 * battles running too long. RemoveBattle later frees the id and disposes the battle. A separate
 * static temporary battle sits outside the registry for one-off uses.
 */
using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
	public class BattleMgr : SingleEntity<BattleMgr>
	{
		/// <summary>
		/// Packs both numbers into one value: 16 * 10000 + 105 = 160105.
		/// </summary>
		public static long FVersion => Version * 10000 + SubVersion;
		public const long Version = 16; // 仅大厅版本
		public const long SubVersion = 105; // 次版本

		/// <summary>
		/// 战斗逻辑处理
		/// </summary>
		public BaseBattleProcess BattleProcess { get; private set; }

		/// <summary>
		/// 服务器战斗逻辑处理
		/// </summary>
		public BaseBattleProcess LogicBattleProcess { get; private set; }

		/// <summary>
		/// 战斗ID分发
		/// </summary>
		public IDGeneraterComponent IDGenerater { get; private set; }

		/// <summary>
		/// Registered battles by id; this is the source of truth for lookups and removal.
		/// </summary>
		private Dictionary<long, BaseBattleField> m_Battles;
		/// <summary>
		/// Ids scanned by the timeout check; entries may outlive their battle and are pruned lazily
		/// in Update.
		/// </summary>
		private List<long> m_BattleIds;
		/// <summary>
		/// One hooked battle id per type, set by SetHookBattle and read by GetBattle(BattleType).
		/// </summary>
		private Dictionary<BattleType, long> m_Type2Battles;
		private Action m_UpdateAction;
		private int m_UpdateTime;

		private const int BattlePoolSize = 4096; // 对象池容量

		#region 单例战斗（用于临时使用，如技能预览等）
		private static BaseBattleField s_TempBattle; // 单例战斗
		/// <summary>
		/// 临时战斗
		/// </summary>
		public static BaseBattleField TempBattle
		{
			get
			{
				if (s_TempBattle == null)
				{
					// Created lazily on first access with no owner manager and registered nowhere,
					// so it gets no generated id.
					s_TempBattle = BaseBattleField.Create(null, true);
					s_TempBattle.SetBattleInfo(1, 1);
				}
				return s_TempBattle;
			}
		}

		/// <summary>
		/// 重置临时战斗
		/// </summary>
		public static void ResetTempBattle()
		{
			var temp = s_TempBattle;
			// Clearing the static before Dispose means IsTempBattle returns false while the old
			// battle is being disposed, and the next TempBattle access builds a fresh one.
			s_TempBattle = null;
			temp?.Dispose();
		}

		/// <summary>
		/// 是否是临时对象
		/// </summary>
		public static bool IsTempBattle(BaseBattleField battle)
		{
			return s_TempBattle != null && s_TempBattle == battle;
		}
		#endregion

		public void Awake()
		{
			m_Battles = new Dictionary<long, BaseBattleField>();
			m_BattleIds = new List<long>();
			m_Type2Battles = new Dictionary<BattleType, long>();

			IDGenerater = new IDGeneraterComponent();
			// Id 1 is passed with true before any battle is created; the temporary battle also
			// uses id 1.
			IDGenerater.Retain(1, true);

			{
				LogicBattleProcess = AddComponent<ServerBattleProcess>(); // 战斗逻辑
			}
			m_UpdateTime = 0;

			// Both process references point at the same server process, so the isLogic choice
			// elsewhere selects the same object either way.
			BattleProcess = LogicBattleProcess;
			BattleProcess.InitBattle();
		}

		protected override void DoDispose()
		{
			// Keys are copied first because removing from a dictionary while enumerating its Keys
			// would throw.
			var keys = new List<long>(m_Battles.Keys);
			for (int i = 0; i < keys.Count; ++i)
			{
				// The current wave is disposed before the battle that holds it.
				m_Battles[keys[i]].CurrentWave?.Dispose();
				m_Battles[keys[i]].Dispose();
				m_Battles.Remove(keys[i]);
			}
			m_Type2Battles = null;
			m_BattleIds = null;
			m_Battles = null;
			BattleProcess = null;
			LogicBattleProcess = null;
			IDGenerater.Dispose();
			IDGenerater = null;
			m_UpdateAction = null;
			base.DoDispose();
		}

		public void Update()
		{
			m_UpdateAction?.Invoke();

			// 服务器战斗检测都5秒1次
			var now = (int)DateMgr.Game.Now;
			// Example: with the last check at 100, calls at 101 to 104 return here and the scan
			// runs again at 105.
			if (now - m_UpdateTime < 5)
			{
				return;
			}
			m_UpdateTime = now;
			// Walks backwards so that RemoveAt does not shift entries that have not yet been
			// visited.
			for (int i = m_BattleIds.Count - 1; i >= 0; i--)
			{
				long battleId = m_BattleIds[i];
				try
				{
					BaseBattleField battle;
					if (!m_Battles.TryGetValue(battleId, out battle))
					{
						// RemoveBattle and RemoveBattleId only touch m_Battles, so stale ids are
						// dropped here.
						m_BattleIds.RemoveAt(i);
						continue;
					}
					// The timeout is measured on the running wave, not on the registered root
					// battle.
					battle = battle.RunningWave;
					int createTime = battle.CreateTime;
					if (createTime <= 0) continue;
					int past = now - createTime;
					// Setting IsTimeOut makes each battle log only once, for example first at 301
					// seconds past its CreateTime. The try/catch keeps one faulty battle from
					// stopping the scan of the rest.
					if (past > 300 && battle.BattleInfo != null && !battle.BattleInfo.IsTimeOut)
					{
						Log.Error($"战斗超时: 经过{past}秒  {battle.BattleType}: {battle.BattleInfo.ExportAnalyzeLog()}");
						if (battle.BattleInfo != null)
						{
							battle.BattleInfo.IsTimeOut = true;
						}
					}
				}
				catch (Exception ex)
				{
					Log.Error($"超时刷新错误：{ex}");
				}
			}
		}

		public BaseBattleField GetBattle(BattleType battleType)
		{
			// Returns null when no id is hooked for the type, or when the hooked id is no longer
			// registered.
			if (m_Type2Battles != null && m_Type2Battles.ContainsKey(battleType))
			{
				return GetBattle(m_Type2Battles[battleType]);
			}
			return null;
		}

		public BaseBattleField GetBattle(long battleId)
		{
			if (m_Battles != null && m_Battles.ContainsKey(battleId))
			{
				return m_Battles[battleId];
			}
			return null;
		}

		public Dictionary<long, BaseBattleField> GetAll()
		{
			return m_Battles;
		}

		public int GetBattleCount()
		{
			return m_Battles != null ? m_Battles.Count : 0;
		}

		public T CreateBattle<T>(long seed, object args = null) where T : BaseBattleField
		{
			return CreateBattle(seed, BattleProcess.IsLogic, typeof(T), args) as T;
		}

		public BaseBattleField CreateBattle(long seed, BattleType battleType, bool isLogic, object args = null)
		{
			// The class is found by name, so battle type X must map to a class named
			// ETHotfix.XBattleField.
			return CreateBattle(seed, isLogic, Type.GetType($"ETHotfix.{battleType}BattleField"), args);
		}

		private static int s_MaxCount = 0;

		private BaseBattleField CreateBattle(long seed, bool isLogic, Type type, object args = null)
		{
			// Only ever raises the shared pool size, never lowers it.
			if (ETModel.Pools.PoolSize < BattlePoolSize)
			{
				ETModel.Pools.PoolSize = BattlePoolSize;
			}

			BaseBattleField battle = BaseBattleField.Create(this, isLogic, type);
			if (battle == null) return null;

			var battleId = IDGenerater.GetAndRetain();
			try
			{
				battle.SetBattleInfo(battleId, seed, args);
				BaseBattleProcess process = isLogic ? LogicBattleProcess : BattleProcess;
				process.OnCreateBattle(battle);
			}
			catch
			{
				// On failure the id is given back with false and the half-built battle is disposed
				// before rethrowing, so nothing is registered.
				IDGenerater.Retain(battleId, false);
				try
				{
					battle.Dispose();
				}
				catch (Exception e)
				{
					ETModel.Log.Error($"释放初始化失败的战斗出错：{e}");
				}
				throw;
			}

			// Runs when no BattleServerComponent instance exists or it reports InReload. Example:
			// the first log fires at 31 battles, then not again until 47. s_MaxCount is static and
			// is never lowered.
			if (SingleComponent<BattleServerComponent>.Instance?.InReload ?? true)
			{
				int count = GetBattleCount() + 1;
				if (count > 30 && count - s_MaxCount > 15)
				{
					s_MaxCount = count;
					Log.Error($"v{ETHotfix.BattleMgr.FVersion}: 当前战斗场数 | {count}");
				}
			}

			long id = battle.BattleId;
			m_Battles[id] = battle;
			m_BattleIds.Add(id);

			return battle;
		}

		public BaseBattleField CreateContinueBattle(BaseBattleField from, long seed)
		{
			// The continuation reuses from.BattleId. It gets no new id and is not added to
			// m_Battles or m_BattleIds.
			BaseBattleField battle = BaseBattleField.Create(this, from.IsLogic, Type.GetType($"ETHotfix.{from.BattleType}BattleField"));
			if (battle == null) return null;
			// Keeps RootBattle pointing at the first battle of a chain: A to B gives root A, and B
			// to C also gives root A.
			battle.RootBattle = from.RootBattle ?? from; // 续战需处理RootBattle指向的问题
			battle.SetBattleInfo(from.BattleId, seed);
			BaseBattleProcess process = from.IsLogic ? LogicBattleProcess : BattleProcess;
			process.OnCreateBattle(battle);
			return battle;
		}

		public void FinishBattle(long battleId, Action endAction = null, bool isBalance = true)
		{
			if (!m_Battles.ContainsKey(battleId))
			{
				Log.Error($"尝试结束未记录的战斗ID: {battleId}");
				return;
			}
			BaseBattleField battle = m_Battles[battleId];
			BaseBattleProcess process = battle.IsLogic ? LogicBattleProcess : BattleProcess;
			// Runs without being awaited; an unknown id only logs and does nothing.
			process.OnFinishBattle(battle, endAction, isBalance).Coroutine();
		}

		public void RemoveBattle(long battleId)
		{
			if (m_Battles.ContainsKey(battleId))
			{
				BaseBattleField battle = m_Battles[battleId];
				m_Battles.Remove(battleId);
				IDGenerater.Retain(battleId, false);
				battle.Dispose();
			}
		}

		/// <summary>
		/// 移除战斗ID
		/// </summary>
		/// <param name="battleId"></param>
		public void RemoveBattleId(long battleId)
		{
			// Unlike RemoveBattle, this frees the id without disposing the battle.
			m_Battles.Remove(battleId);
			IDGenerater.Retain(battleId, false);
		}

		public void SetHookBattle(BattleType battleType, long battleId)
		{
			m_Type2Battles[battleType] = battleId;
		}

		public void Print()
		{
		}
	}
}
