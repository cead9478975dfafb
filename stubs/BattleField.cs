// Stands in for the battle engine's field: one battle with its frame clock, message bus, skill
// releases, units and teams, run frame by frame (0.2 s each), deterministic from its seed. Only
// what the battle code calls, each doing the plain thing its name says.
using ETModel;

namespace ETHotfix
{
	public enum BattleType
	{
		None,
		Explore,
		HeroDrill,
		TrialTowerSingle,
		TrialTowerAll,
		Wandeng,
	}

	public class BaseBattleField : Entity
	{
		/// <summary>
		/// A battle that no side has won by then ends at this time, in seconds.
		/// </summary>
		public const int MaxTime = 90;

		private BaseBattleField m_Root;
		private BaseBattleField m_Current;
		private readonly Dictionary<long, Action<SubUnit>> m_UpdateActions = new Dictionary<long, Action<SubUnit>>();
		private readonly List<BattleTeamData> m_Teams = new List<BattleTeamData>();

		public long BattleId { get; private set; }
		public BattleType BattleType { get; private set; }
		public bool IsLogic { get; private set; }
		public object Args { get; private set; }
		public bool InBattle { get; private set; }
		public bool IsOver { get; private set; }
		/// <summary>
		/// After the end: true when the first team (the attacker) won.
		/// </summary>
		public bool IsWin { get; private set; }
		public int CreateTime { get; set; }

		public BattleInfo BattleInfo { get; private set; }
		public FrameTimer FrameTimer { get; } = new FrameTimer();
		public MsgManager MsgManager { get; } = new MsgManager();
		public IDGeneraterComponent IDGenerater { get; } = new IDGeneraterComponent();
		public SkillReleaseComponent SkillRelease { get; } = new SkillReleaseComponent();
		public BattleUnitComponent BattleUnit { get; }
		public FightComponent FightComponent { get; }

		public IReadOnlyList<BattleTeamData> Teams => m_Teams;

		/// <summary>
		/// The wave that continues this battle last; the battle itself when none does.
		/// </summary>
		public BaseBattleField CurrentWave => m_Current ?? this;
		public BaseBattleField RunningWave => CurrentWave;

		public BaseBattleField RootBattle
		{
			get => m_Root;
			set
			{
				m_Root = value;
				value.m_Current = this;
			}
		}

		public BaseBattleField()
		{
			BattleUnit = new BattleUnitComponent(this);
			FightComponent = new FightComponent(this);
			MsgManager.Subscribe("AddBattleUpdateAction", new Action<long, Action<SubUnit>>((id, action) => m_UpdateActions[id] = action));
			MsgManager.Subscribe("RemoveBattleUpdateAction", new Action<long>(id => m_UpdateActions.Remove(id)));
		}

		/// <summary>
		/// A plain field, as the temporary battle uses.
		/// </summary>
		public static BaseBattleField Create(BattleMgr mgr, bool isLogic)
		{
			return Create(mgr, isLogic, typeof(BaseBattleField));
		}

		/// <summary>
		/// A field of the given class, null when there is none. Its BattleType is the class name
		/// less "BattleField".
		/// </summary>
		public static BaseBattleField Create(BattleMgr mgr, bool isLogic, Type type)
		{
			if (type == null || !typeof(BaseBattleField).IsAssignableFrom(type))
			{
				return null;
			}
			var battle = (BaseBattleField)Activator.CreateInstance(type);
			battle.IsLogic = isLogic;
			Enum.TryParse(type.Name.Replace("BattleField", ""), out BattleType battleType);
			battle.BattleType = battleType;
			battle.AddBattleComponent<BattleTweenComponent>();
			return battle;
		}

		public void SetBattleInfo(long battleId, long seed, object args = null)
		{
			BattleId = battleId;
			BattleInfo = new BattleInfo(seed);
			Args = args;
		}

		/// <summary>
		/// Places a team and its units; the first team added is the attacker, the second the
		/// defender (IsEnemy).
		/// </summary>
		public void AddTeam(BattleTeamData team)
		{
			team.IsEnemy = m_Teams.Count > 0;
			m_Teams.Add(team);
			foreach (var unitData in team.SlotUnits)
			{
				BattleUnit.Add(SubUnit.Create(this, team, unitData));
			}
		}

		/// <summary>
		/// Starts the battle: units build their buffs on "StartBattle".
		/// </summary>
		public void Start()
		{
			CreateTime = (int)DateMgr.Game.Now;
			InBattle = true;
			MsgManager.Publish("StartBattle");
		}

		/// <summary>
		/// One frame: due waits and delays, frame listeners, the moves' per-unit actions, then each
		/// unit acts; the battle ends when a side has no living unit or the time is up.
		/// </summary>
		public void Update()
		{
			if (!InBattle || IsOver)
			{
				return;
			}
			FrameTimer.Tick();
			foreach (var action in m_UpdateActions.Values.ToArray())
			{
				foreach (var unit in BattleUnit.Units.ToArray())
				{
					action(unit);
				}
			}
			foreach (var unit in BattleUnit.Units.ToArray())
			{
				unit.Update();
			}
			BattleUnit.Update();
			bool attackerAlive = BattleUnit.Units.Any(u => !u.IsDie && !u.IsEnemy);
			bool defenderAlive = BattleUnit.Units.Any(u => !u.IsDie && u.IsEnemy);
			if (!attackerAlive || !defenderAlive || FrameTimer.FixedTime >= MaxTime)
			{
				Finish(attackerAlive && !defenderAlive);
			}
		}

		public void RunToEnd()
		{
			while (InBattle && !IsOver)
			{
				Update();
			}
		}

		public void Finish(bool isWin)
		{
			if (IsOver)
			{
				return;
			}
			IsWin = isWin;
			IsOver = true;
			InBattle = false;
			BattleInfo?.AddLog($"battle over, win {isWin} at {FrameTimer.FixedTime}s");
			FrameTimer.Cancel();
		}

		public List<TeamData> GetCampTeamsByUnit(bool enemyCamp, SubUnit unit)
		{
			return m_Teams.Where(t => (t.IsEnemy != unit.IsEnemy) == enemyCamp).Cast<TeamData>().ToList();
		}

		/// <summary>
		/// A unit of the battle, dead or alive; one marked RemoveUnit only with containRemoved.
		/// </summary>
		public SubUnit GetUnit(long id, bool containRemoved = false)
		{
			var unit = BattleUnit.Get(id);
			return unit != null && (containRemoved || !unit.BattleData.QueryBoolean("RemoveUnit")) ? unit : null;
		}

		public bool UnAvailableSkill(long releaseId) => IsOver || !SkillRelease.Contains(releaseId);

		/// <summary>
		/// Where the units may stand: the ends of both teams' lines.
		/// </summary>
		public Fix64 MinX { get; private set; }
		public Fix64 MaxX { get; private set; }

		public void UpdateLimit()
		{
			MinX = -BattleTeamData.LineX - 10;
			MaxX = BattleTeamData.LineX + 10;
		}

		protected override void OnDisposed()
		{
			foreach (var unit in BattleUnit.Units)
			{
				unit.Logic.Dispose();
			}
			FrameTimer.Cancel();
			base.OnDisposed();
		}
	}

	public class ExploreBattleField : BaseBattleField
	{
	}

	public class TrialTowerSingleBattleField : BaseBattleField
	{
	}

	public class TrialTowerAllBattleField : BaseBattleField
	{
	}

	public class WandengBattleField : BaseBattleField
	{
	}

	public class HeroDrillBattleField : BaseBattleField
	{
		/// <summary>
		/// A drill shown on a client; never on the server.
		/// </summary>
		public bool IsLocalPresentation => !IsLogic;

		/// <summary>
		/// Shows a unit's starting look in a client presentation: nothing to show on the server.
		/// </summary>
		public void ApplyPresentationInitialState(SubUnit unit)
		{
		}
	}

	/// <summary>
	/// A part of a battle field or unit: Awake runs OnAwake, Dispose OnDisposed; subscriptions made
	/// with Subscribe end with it.
	/// </summary>
	public abstract class BattleComponent : Component
	{
		private readonly List<(string, Action)> m_Subscribed = new List<(string, Action)>();

		/// <summary>
		/// Kept from Awake, so it still answers while the component is disposed.
		/// </summary>
		public BaseBattleField BattleField { get; private set; }

		public T GetParent<T>() where T : Entity => Parent as T;

		internal void Awake()
		{
			BattleField = Parent as BaseBattleField ?? (Parent as BasicUnit)?.Unit.BattleField;
			OnAwake();
		}

		protected virtual void OnAwake()
		{
		}

		public void Subscribe(string key, Action handler)
		{
			BattleField.MsgManager.Subscribe(key, handler);
			m_Subscribed.Add((key, handler));
		}

		protected override void OnDisposed()
		{
			foreach (var (key, handler) in m_Subscribed)
			{
				BattleField.MsgManager.Unsubscribe(key, handler);
			}
			m_Subscribed.Clear();
		}
	}

	public static class BattleComponentHelper
	{
		public static T AddBattleComponent<T>(this Entity entity) where T : BattleComponent, new()
		{
			var component = entity.AddComponent<T>();
			component.Awake();
			return component;
		}
	}

	/// <summary>
	/// Sets up battles: the helpers once, then each battle's teams from its args
	/// {team, eteam} (team records as HomeGuardTeamData reads them), and ends them.
	/// </summary>
	public abstract class BaseBattleProcess : Component
	{
		public virtual bool IsLogic => true;

		public void InitBattle()
		{
			var mgr = (Entity)Parent;
			mgr.AddComponent<SkillHelper>();
			mgr.AddComponent<BuffHelper>();
			mgr.AddComponent<UnitHelper>();
			mgr.AddComponent<MapComponent>();
			mgr.AddComponent<BattleValueComponent>();
			mgr.AddComponent<BehaviourComponent>();
		}

		public void OnCreateBattle(BaseBattleField battle)
		{
			if (battle.Args is not DData args)
			{
				return;
			}
			foreach (string key in new[] { "team", "eteam" })
			{
				var team = new HomeGuardTeamData { BattleField = battle, Data = args.QueryData(key) ?? new DData() };
				team.Refresh();
				battle.AddTeam(team);
			}
			battle.Start();
		}

		/// <summary>
		/// Ends a battle still running (a draw counts as a loss), writes the result to BattleInfo
		/// when balancing, then calls endAction.
		/// </summary>
		public async ETTask OnFinishBattle(BaseBattleField battle, Action endAction, bool isBalance)
		{
			battle.Finish(false);
			if (isBalance)
			{
				battle.BattleInfo.Result = new DData("isWin", battle.IsWin, "time", battle.FrameTimer.FixedTime);
			}
			await ETTask.CompletedTask;
			endAction?.Invoke();
		}
	}

	public class ServerBattleProcess : BaseBattleProcess
	{
	}

	/// <summary>
	/// The battle server role's state; no role of this program adds it.
	/// </summary>
	public class BattleServerComponent : SingleComponent<BattleServerComponent>
	{
		public bool InReload { get; set; }
	}

	/// <summary>
	/// Battle time in frames of 200 ms. Waits and delays come due in time order; a cancelled or
	/// ended battle answers the pending waits with false.
	/// </summary>
	public class FrameTimer
	{
		public const int FrameMs = 200;

		private readonly SortedDictionary<(long, long), Action<bool>> m_Timers = new SortedDictionary<(long, long), Action<bool>>();
		private long m_Seq;

		public long Time { get; private set; }

		public float FixedTime => Time / 1000f;

		public event Action BattleFrameUpdate;

		private void Add(long ms, Action<bool> action)
		{
			long due = Time + Math.Max(FrameMs, (ms + FrameMs - 1) / FrameMs * FrameMs);
			m_Timers.Add((due, ++m_Seq), action);
		}

		public ETTask<bool> WaitAsync(long ms, ETCancellationToken token = null)
		{
			var task = new ETTask<bool>();
			Add(ms, task.SetResult);
			return task;
		}

		public void Delay(long ms, Action action)
		{
			Add(ms, ok =>
			{
				if (ok)
				{
					action();
				}
			});
		}

		public void Tick()
		{
			Time += FrameMs;
			while (m_Timers.Count > 0)
			{
				var first = m_Timers.First();
				if (first.Key.Item1 > Time)
				{
					break;
				}
				m_Timers.Remove(first.Key);
				first.Value(true);
			}
			BattleFrameUpdate?.Invoke();
		}

		public void Cancel()
		{
			while (m_Timers.Count > 0)
			{
				var first = m_Timers.First();
				m_Timers.Remove(first.Key);
				first.Value(false);
			}
		}
	}

	/// <summary>
	/// The battle's event bus: Publish calls at once each handler subscribed to the key whose
	/// parameters match (or that takes none).
	/// </summary>
	public class MsgManager
	{
		private readonly Dictionary<string, List<Delegate>> m_Handlers = new Dictionary<string, List<Delegate>>();

		public void Subscribe(string key, Delegate handler)
		{
			if (!m_Handlers.TryGetValue(key, out var list))
			{
				m_Handlers[key] = list = new List<Delegate>();
			}
			list.Add(handler);
		}

		public void Unsubscribe(string key, Delegate handler)
		{
			if (m_Handlers.TryGetValue(key, out var list))
			{
				list.Remove(handler);
			}
		}

		private void Run(string key, params object[] args)
		{
			if (string.IsNullOrEmpty(key) || !m_Handlers.TryGetValue(key, out var list))
			{
				return;
			}
			foreach (var handler in list.ToArray())
			{
				if (handler is Action action)
				{
					action();
				}
				else if (handler.Method.GetParameters().Length == args.Length)
				{
					handler.DynamicInvoke(args);
				}
			}
		}

		public void Publish(string key) => Run(key);
		public void Publish<A>(string key, A a) => Run(key, a);
		public void Publish<A, B>(string key, A a, B b) => Run(key, a, b);
		public void Publish<A, B, C>(string key, A a, B b, C c) => Run(key, a, b, c);
	}

	/// <summary>
	/// The battle's log, result, random source and damage counts.
	/// </summary>
	public class BattleInfo
	{
		private readonly List<string> m_Logs = new List<string>();

		public BattleInfo(long seed)
		{
			FightRandom = new FightRandom(seed);
		}

		public FightRandom FightRandom { get; }
		public DData Other { get; } = new DData();
		public bool IsTimeOut { get; set; }
		public DData Result { get; set; }
		/// <summary>
		/// Per unit id and damage type, the amount it dealt.
		/// </summary>
		public Dictionary<(long, DmgType), long> Damages { get; } = new Dictionary<(long, DmgType), long>();

		public void AddLog(string msg, bool isEnemy = false, bool flag = false)
		{
			m_Logs.Add((isEnemy ? "[E] " : "[A] ") + msg);
		}

		public string ExportAnalyzeLog() => string.Join("\n", m_Logs);
	}

	/// <summary>
	/// The battle's random numbers, the same sequence for the same seed (xorshift).
	/// </summary>
	public class FightRandom
	{
		private ulong m_State;

		public FightRandom(long seed)
		{
			m_State = (ulong)seed * 2654435761UL + 0x9E3779B97F4A7C15UL;
		}

		/// <summary>
		/// An int from min up to max, max left out.
		/// </summary>
		public int Next(int min, int max)
		{
			m_State ^= m_State << 13;
			m_State ^= m_State >> 7;
			m_State ^= m_State << 17;
			return max <= min ? min : min + (int)(m_State % (ulong)(max - min));
		}
	}

	/// <summary>
	/// The data of the running skill releases, kept while referenced.
	/// </summary>
	public class SkillReleaseComponent
	{
		private readonly Dictionary<long, (DData data, int refs)> m_Releases = new Dictionary<long, (DData, int)>();

		public DData Create(long releaseId)
		{
			var data = new DData("IID", releaseId);
			m_Releases[releaseId] = (data, 1);
			return data;
		}

		public bool Contains(long releaseId) => m_Releases.ContainsKey(releaseId);

		public DData Get(long releaseId) => m_Releases.TryGetValue(releaseId, out var r) ? r.data : null;

		public void RefRetain(long releaseId)
		{
			if (m_Releases.TryGetValue(releaseId, out var r))
			{
				m_Releases[releaseId] = (r.data, r.refs + 1);
			}
		}

		public void RefRelease(long releaseId)
		{
			if (m_Releases.TryGetValue(releaseId, out var r))
			{
				if (r.refs <= 1)
				{
					m_Releases.Remove(releaseId);
				}
				else
				{
					m_Releases[releaseId] = (r.data, r.refs - 1);
				}
			}
		}
	}

	/// <summary>
	/// The battle's units and the mutinies running on them.
	/// </summary>
	public class BattleUnitComponent
	{
		private readonly BaseBattleField m_Battle;
		private readonly Dictionary<long, (Fix64 left, long caster)> m_Mutinies = new Dictionary<long, (Fix64, long)>();

		public List<SubUnit> Units { get; } = new List<SubUnit>();
		public List<SubUnit> DieUnits { get; } = new List<SubUnit>();

		public BattleUnitComponent(BaseBattleField battle)
		{
			m_Battle = battle;
		}

		public void Add(SubUnit unit) => Units.Add(unit);

		public SubUnit Get(long unitId) => Units.FirstOrDefault(u => u.Id == unitId);

		public void RefreshDieUnits()
		{
			DieUnits.Clear();
			DieUnits.AddRange(Units.Where(u => u.IsDie));
		}

		/// <summary>
		/// Seconds left of the unit's mutiny, -1 when it has none.
		/// </summary>
		public Fix64 GetMutinyTime(long unitId) => m_Mutinies.TryGetValue(unitId, out var m) ? m.left : -1;

		public void SetMutinyUnit(long unitId, Fix64 time, long casterIID)
		{
			m_Mutinies[unitId] = (time, casterIID);
		}

		/// <summary>
		/// Counts the mutinies down; at the end the unit goes back to its own side and its
		/// MutinyOverAction runs.
		/// </summary>
		public void Update()
		{
			foreach (var id in m_Mutinies.Keys.ToArray())
			{
				var (left, caster) = m_Mutinies[id];
				left -= Fix64.New(FrameTimer.FrameMs) / 1000;
				if (left > 0)
				{
					m_Mutinies[id] = (left, caster);
					continue;
				}
				m_Mutinies.Remove(id);
				var unit = Get(id);
				if (unit != null)
				{
					unit.IsEnemy = unit.TeamData.IsEnemy;
					var over = unit.UnitData.MutinyOverAction;
					unit.UnitData.MutinyOverAction = null;
					over?.Invoke();
				}
			}
		}
	}

	public class FightComponent
	{
		private readonly BaseBattleField m_Battle;

		public FightComponent(BaseBattleField battle)
		{
			m_Battle = battle;
		}

		/// <summary>
		/// The living enemy nearest the unit.
		/// </summary>
		public SubUnit GetEnemyUnit(long unitId)
		{
			var unit = m_Battle.BattleUnit.Get(unitId);
			return unit == null ? null : m_Battle.BattleUnit.Units.Where(u => !u.IsDie && u.IsEnemy != unit.IsEnemy)
				.OrderBy(u => Fix64.Abs(u.Position.x - unit.Position.x).internal_value).ThenBy(u => u.Id).FirstOrDefault();
		}
	}

	public static class GlobalConstant
	{
		public static bool PrintBattleLog;
		public static Fix3 DefaultFix3 = Fix3.zero;
	}

	/// <summary>
	/// The battle map: lanes one apart, land rows from 0 up and air rows over them.
	/// </summary>
	public class MapComponent : SingleComponent<MapComponent>
	{
		public Fix64 GetLoadY(int row, bool isLand, BaseBattleField battle) => isLand ? row : Fix64.New(row) + Fix64.one / 2;
	}

	/// <summary>
	/// A team castle's layout: its slots stand one apart behind the castle.
	/// </summary>
	public class CastleComponent : Component
	{
		public Fix3 Position;

		public Fix3 GetUnitPos(int slot) => Position + Fix3.New(slot, 0);
	}

	public class BattleValueComponent : SingleComponent<BattleValueComponent>
	{
		/// <summary>
		/// The buff types that id 9001 stands for.
		/// </summary>
		public HashSet<int> GanDianList { get; } = new HashSet<int>();
	}
}
