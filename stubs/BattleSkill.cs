// Stands in for the battle engine's skills and the behaviour-tree runtime: the SkillConfig
// table, a unit's skills with cooldowns, one node tree per skill built from the config's Nodes,
// and a release that runs the nodes on the skill's targets in order. Only what the battle code
// calls, each doing the plain thing its name says.
using System.Text.Json;
using System.Text.Json.Serialization;
using ETModel;

namespace ETHotfix
{
	public enum SkillKind
	{
		Normal,
		Active,
		Passive,
	}

	public enum RefTriggerType
	{
		Buff,
		AfterMutiny,
	}

	/// <summary>
	/// A skill: CoolTime (seconds); Target Enemy (the nearest, the default), Enemies, Self,
	/// Allies or DeadAllies; Passive skills are only cast for others; Trigger a RefTriggerType
	/// that casts it; Nodes, the effect nodes in order, each {Type, field: value...}.
	/// </summary>
	public class SkillConfig : IConfig
	{
		public Fix64 CoolTime => QueryDouble("CoolTime");
		public string Target => QueryString("Target") ?? "Enemy";
		public bool Passive => QueryBoolean("Passive");
		public string Trigger => QueryString("Trigger");
		public List<DData> Nodes => QueryDataList("Nodes") ?? new List<DData>();
	}

	[Config(-1)]
	public class UnitSkillConfigCategory : ACategory<SkillConfig>
	{
		public static UnitSkillConfigCategory Instance;
		public override Type ConfigType => typeof(SkillConfig);
		public override string ConfigFile => "SkillConfig";
		public SkillConfig GetSkill(int id) => Get(id);

		public override void EndInit()
		{
			Instance = this;
		}
	}

	/// <summary>
	/// The skill system of the battle helpers; ExportSkillConfig gives a skill's config by id,
	/// null when there is none.
	/// </summary>
	public class BehaviourComponent : SingleComponent<BehaviourComponent>
	{
		public SkillConfig ExportSkillConfig(string id, bool clone) => int.TryParse(id, out int skillId) ? UnitSkillConfigCategory.Instance?.GetSkill(skillId) : null;
	}

	public class RuntimeTree
	{
		public DData DData { get; } = new DData();
	}

	/// <summary>
	/// A skill's node tree on its unit.
	/// </summary>
	public class ETRuntimeTree : RuntimeTree
	{
		private static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions { IncludeFields = true, Converters = { new Fix64Converter() } };

		public SubUnit SubUnit { get; }
		public BaseBattleField BattleField => SubUnit.BattleField;
		public SkillConfig SkillConfig { get; }
		public List<NPImpactData> Nodes { get; } = new List<NPImpactData>();

		public ETRuntimeTree(SubUnit unit, SkillConfig config)
		{
			SubUnit = unit;
			SkillConfig = config;
			foreach (var db in config.Nodes)
			{
				var type = Type.GetType("ETHotfix." + db.QueryString("Type"), true);
				var node = (NPImpactData)JsonSerializer.Deserialize(db.ToJson(), type, s_Options);
				Nodes.Add(node);
				node.Init(this);
			}
		}

		public void SetPosition(Fix3 pos) => DData.Set("Position", pos);

		private class Fix64Converter : JsonConverter<Fix64>
		{
			public override Fix64 Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => Fix64.New(reader.GetDouble());

			public override void Write(Utf8JsonWriter writer, Fix64 value, JsonSerializerOptions options) => writer.WriteNumberValue(value.db_value);
		}
	}

	/// <summary>
	/// An effect node of a skill tree. The release sets ReleaseId, then calls Execute on each
	/// target (the caster when IsSelfTarget) or DoArray once when IsArray; false stops the
	/// release.
	/// </summary>
	[Serializable]
	public abstract class NPImpactData
	{
		public ETRuntimeTree RuntimeTree { get; private set; }
		public RuntimeTree OwnerRuntimeTree => RuntimeTree;
		public bool IsSelfTarget { get; protected set; }
		public long ReleaseId { get; set; }

		/// <summary>
		/// The release is over or the battle ended.
		/// </summary>
		protected bool UnAvailable => RuntimeTree.BattleField.UnAvailableSkill(ReleaseId);

		public virtual bool IsArray => false;

		protected virtual bool IsChangePos => false;

		public void Init(ETRuntimeTree tree)
		{
			RuntimeTree = tree;
			OnInit();
		}

		protected virtual void OnInit()
		{
		}

		public virtual ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target) => ETTask<bool>.FromResult(true);

		public virtual ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets) => ETTask<bool>.FromResult(true);

		/// <summary>
		/// The display twin of DoArray: nothing to show on the server.
		/// </summary>
		protected ETTask<bool> D_ExecuteArray(BaseBattleField battleField, long releaseID, LongArray targets) => ETTask<bool>.FromResult(true);

		protected async ETVoid DoSub(BaseBattleField battleField, ETTask<bool> task, long releaseId)
		{
			await task;
		}

		public virtual List<string> GetAllModels() => new List<string>();

		public virtual List<string> GetSkins() => new List<string>();
	}

	/// <summary>
	/// Which units a move hits: the caster's enemies.
	/// </summary>
	[Serializable]
	public class NPGetSkillTarget
	{
	}

	/// <summary>
	/// Sets the unit's idle animation.
	/// </summary>
	[Serializable]
	public class NPChangeAnim : NPImpactData
	{
		public string IdleAnim;

		public override ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit unit)
		{
			unit.BattleData.SetOther("Motion_Idle", IdleAnim);
			return ETTask<bool>.FromResult(true);
		}
	}

	public class NPPublishMsg
	{
		/// <summary>
		/// A buff's custom event on the battle bus, with the source and holder ids.
		/// </summary>
		public static void Publish(BaseBattleField battle, string key, SubUnit from, SubUnit unit, object a, object b, int c, int d, long damageType, bool isFirst)
		{
			battle?.MsgManager.Publish(key, from?.Id ?? 0, unit?.Id ?? 0);
		}
	}

	/// <summary>
	/// A buff a node gives: BuffId, with Id the instance id its tree gives it.
	/// </summary>
	[Serializable]
	public class SingleBuffData
	{
		public int BuffId;
		public long Id;

		/// <summary>
		/// Buffs carry no models on the server.
		/// </summary>
		public IEnumerable<string> GetAllModels(SingleBuffData self) => Enumerable.Empty<string>();

		public IEnumerable<string> GetSkins(SingleBuffData self) => Enumerable.Empty<string>();
	}

	[Serializable]
	public class SingleBuffDataList : List<SingleBuffData>
	{
		public List<SingleBuffData> List => this;
	}

	[Serializable]
	public class StringList : List<string>
	{
		public List<string> List => this;
	}

	[Serializable]
	public class IntList : List<int>
	{
	}

	public static class BehaviourHelper
	{
		public static NPBehave.PopupValues<int> EffectPlaces { get; } = new NPBehave.PopupValues<int>();
	}

	/// <summary>
	/// Starts a skill's releases and runs them.
	/// </summary>
	public class SkillDeployer
	{
		private readonly SkillData m_Skill;
		private readonly Dictionary<long, SubUnit> m_Locks = new Dictionary<long, SubUnit>();

		public SkillDeployer(SkillData skill)
		{
			m_Skill = skill;
		}

		/// <summary>
		/// The release's data {IID, SkillData, FromUnitId, RootId, Position}; a locked target is
		/// its only target.
		/// </summary>
		public DData CreateReleaseData(long releaseId, long rootId, SubUnit lockTarget)
		{
			var unit = m_Skill.Unit;
			var data = unit.BattleField.SkillRelease.Create(releaseId);
			data.Set("SkillData", m_Skill);
			data.SetLong("FromUnitId", unit.Id);
			data.SetLong("RootId", rootId);
			data.Set("Position", lockTarget?.Position ?? m_Skill.GetPosition());
			m_Locks[releaseId] = lockTarget;
			m_Skill.LastRelease = data;
			return data;
		}

		public void DeploySkill(long releaseId, bool flag)
		{
			Run(releaseId).Coroutine();
		}

		private async ETTask Run(long releaseId)
		{
			var skill = m_Skill;
			var battle = skill.BattleField;
			var data = battle.SkillRelease.Get(releaseId);
			skill.StartCooldown();
			m_Locks.Remove(releaseId, out var lockTarget);
			var targets = lockTarget != null ? new List<SubUnit> { lockTarget } : skill.SelectTargets();
			skill.Tree.SetPosition(data.QueryFix3("Position"));
			foreach (var node in skill.Tree.Nodes)
			{
				node.ReleaseId = releaseId;
				bool ok = true;
				if (node.IsArray)
				{
					var ids = new LongArray(targets.Select(t => t.Id).ToArray());
					ok = await node.DoArray(battle, releaseId, ids);
					ids.Release();
				}
				else
				{
					foreach (var target in node.IsSelfTarget ? new List<SubUnit> { skill.Unit } : targets)
					{
						if (!(ok = await node.Execute(battle, releaseId, target)))
						{
							break;
						}
					}
				}
				if (!ok)
				{
					break;
				}
			}
			battle.SkillRelease.RefRelease(releaseId);
		}
	}

	/// <summary>
	/// A skill of a unit.
	/// </summary>
	public class SkillData
	{
		private long m_ReadyTime;
		private Action m_OnReady;

		public SkillConfig Config { get; }
		public SubUnit Unit { get; }
		public SkillComponent SkillComponent { get; }
		public ETRuntimeTree Tree { get; }
		public SkillDeployer Deployer { get; }
		public DData LastRelease { get; set; }
		public BaseBattleField BattleField => Unit.BattleField;
		public int Forward => Unit.Forward;
		public int SkillCount { get; private set; }
		public Fix64 CoolTime => Config.CoolTime;
		public bool IsDisposed => Unit.BattleField.IsDisposed;
		public long UnitIID => Unit.Id;
		public LongArray SummonUnit => null;
		public bool IsCooldownReady => BattleField.FrameTimer.Time >= m_ReadyTime;

		public SkillData(SkillComponent component, SkillConfig config)
		{
			SkillComponent = component;
			Unit = component.Unit;
			Config = config;
			Deployer = new SkillDeployer(this);
			Tree = new ETRuntimeTree(Unit, config);
		}

		public SkillKind GetSkillKind() => Config.Passive ? SkillKind.Passive : SkillKind.Active;

		public void StartCooldown()
		{
			m_ReadyTime = BattleField.FrameTimer.Time + CoolTime.MicroSec();
			SkillCount++;
		}

		/// <summary>
		/// Brings the cooldown's end t seconds nearer.
		/// </summary>
		public void ResetTime(Fix64 t) => m_ReadyTime -= t.MicroSec();

		public void WaitCooldownReady(Action onReady) => m_OnReady += onReady;

		public void Update()
		{
			if (m_OnReady != null && IsCooldownReady)
			{
				var onReady = m_OnReady;
				m_OnReady = null;
				onReady();
			}
		}

		/// <summary>
		/// The data of the skill's last release.
		/// </summary>
		public DData GetReleaseData(bool flag) => LastRelease;

		public List<SubUnit> SelectTargets()
		{
			var units = BattleField.BattleUnit.Units;
			switch (Config.Target)
			{
				case "Self":
					return new List<SubUnit> { Unit };
				case "Allies":
					return units.Where(u => !u.IsDie && u.IsEnemy == Unit.IsEnemy).ToList();
				case "DeadAllies":
					return units.Where(u => u.IsDie && u.TeamData.IsEnemy == Unit.IsEnemy).ToList();
				case "Enemies":
					return units.Where(u => !u.IsDie && u.IsEnemy != Unit.IsEnemy).ToList();
				default:
					var enemy = BattleField.FightComponent.GetEnemyUnit(Unit.Id);
					return enemy == null ? new List<SubUnit>() : new List<SubUnit> { enemy };
			}
		}

		/// <summary>
		/// Where the skill goes by default: its first target, else its unit.
		/// </summary>
		public Fix3 GetPosition() => SelectTargets().FirstOrDefault()?.Position ?? Unit.Position;

		public void ReleaseSkill() => ReleaseSkill(GetPosition());

		public void ReleaseSkill(Fix3 pos)
		{
			long releaseId = BattleField.IDGenerater.Get();
			Deployer.CreateReleaseData(releaseId, releaseId, null).Set("Position", pos);
			Deployer.DeploySkill(releaseId, true);
		}
	}

	/// <summary>
	/// A unit's skills, from its config's Skills.
	/// </summary>
	public class SkillComponent
	{
		public SubUnit Unit { get; }
		public List<SkillData> Skills { get; } = new List<SkillData>();
		public SkillData MainSkill => Skills.FirstOrDefault();
		public bool ExistSummon => MainSkill?.SummonUnit?.Length > 0;

		public SkillComponent(SubUnit unit)
		{
			Unit = unit;
			foreach (int id in unit.RefData.Skills)
			{
				Skills.Add(new SkillData(this, UnitSkillConfigCategory.Instance.Get(id)));
			}
		}

		public SkillData GetSkillData(int skillId) => Skills.FirstOrDefault(s => s.Config.Id == skillId);

		public void Update()
		{
			foreach (var skill in Skills)
			{
				skill.Update();
			}
		}

		/// <summary>
		/// Casts the first ready skill of its own that has a target; false when none.
		/// </summary>
		public bool ReleaseReady()
		{
			foreach (var skill in Skills)
			{
				if (!skill.Config.Passive && skill.IsCooldownReady && skill.SelectTargets().Count > 0)
				{
					skill.ReleaseSkill();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Casts, locked on target, each skill that this trigger casts.
		/// </summary>
		public void OnTriggerSkill(RefTriggerType type, long releaseId, SubUnit target)
		{
			foreach (var skill in Skills.Where(s => s.Config.Trigger == type.ToString()))
			{
				long id = Unit.BattleField.IDGenerater.Get();
				skill.Deployer.CreateReleaseData(id, releaseId, target);
				skill.Deployer.DeploySkill(id, true);
			}
		}
	}

	/// <summary>
	/// Skill work shared by the nodes.
	/// </summary>
	public class SkillHelper : SingleComponent<SkillHelper>
	{
		private static readonly Fix64 s_Frame = Fix64.New(FrameTimer.FrameMs) / 1000;

		/// <summary>
		/// Gives a node's buff the instance id it keeps in this tree.
		/// </summary>
		public void InitBuffId(ETRuntimeTree tree, SingleBuffData data, bool flag = true)
		{
			data.Id = tree.BattleField.IDGenerater.Get();
		}

		/// <summary>
		/// Rescales a buff by the level of the skill that gave it; skills here have no levels, so
		/// its numbers stay.
		/// </summary>
		public void RefreshBuff(BuffData buff, DData release, bool flag)
		{
		}

		public bool IsMainSkillRelease(BaseBattleField battle, DData release)
		{
			var skill = release?.Query<SkillData>("SkillData");
			return skill != null && skill.SkillComponent.MainSkill == skill;
		}

		public void AddBuffs(ETRuntimeTree tree, SkillData skill, SubUnit target, List<SingleBuffData> buffs, SubUnit from)
		{
			foreach (var buff in buffs ?? new List<SingleBuffData>())
			{
				target.BuffComponent?.AddBuffEx(buff.BuffId, from, true, buff.Id);
			}
		}

		public void RemoveBuffs(SubUnit target, List<SingleBuffData> buffs, bool flag)
		{
			foreach (var buff in buffs ?? new List<SingleBuffData>())
			{
				target.BuffComponent?.RemoveBuff(buff.Id);
			}
		}

		public void ResetAnim(SubUnit unit) => unit.BattleData.RemoveOther("Motion_Idle");

		/// <summary>
		/// Each frame of a move, for each unit: an enemy of the caster inside the swept span
		/// (CheckWeight wide) takes DamagePercent of the caster's attack, the HitBack push and the
		/// buffs (the Back ones on the way back), once a leg or again after CheckInteval.
		/// </summary>
		public void MoveUpdateAction(ETRuntimeTree tree, MoveData data, SubUnit unit, NPGetSkillTarget select, Dictionary<long, Fix64> hits)
		{
			var caster = tree.SubUnit;
			if (unit.IsDie || unit.IsEnemy == caster.IsEnemy)
			{
				return;
			}
			Fix3 last = tree.DData.QueryFix3("Charge_LastMovePos"), now = tree.DData.QueryFix3("Charge_MovePos");
			Fix64 half = Fix64.New(data.CheckWeight) / 2;
			Fix64 min = (last.x < now.x ? last.x : now.x) - half, max = (last.x > now.x ? last.x : now.x) + half;
			if (unit.Position.x < min || unit.Position.x > max)
			{
				return;
			}
			Fix64 time = tree.BattleField.FrameTimer.FixedTime;
			if (hits.TryGetValue(unit.Id, out var hitTime) && (data.CheckInteval <= 0 || time - hitTime < data.CheckInteval))
			{
				return;
			}
			hits[unit.Id] = time;
			bool back = tree.DData.QueryBoolean("Charge_IsBack");
			float percent = back ? data.BackDamagePercent : data.DamagePercent;
			if (percent > 0)
			{
				unit.Damage(caster, (caster.UnitData.Attack * percent / 100).int_value, DmgType.Physics);
			}
			if (data.HitBack > 0)
			{
				unit.MoveComponent.PlayHitBack(data.HitBack, caster.Forward, caster.Id);
			}
			AddBuffs(tree, null, unit, (back ? data.BackBuffList : data.BuffList)?.List, caster);
		}

		/// <summary>
		/// Moves Area along the mover's facing at Speed (plus Acceleration a second), at most
		/// LastTime, frame by frame, keeping Charge_LastMovePos / Charge_MovePos; with IsBack it
		/// clears the hits, stays StayTime and comes back.
		/// </summary>
		public async ETTask DoMoveTask(ETRuntimeTree tree, MoveData data, Action clear, SubUnit mover = null)
		{
			int dir = (mover ?? tree.SubUnit).Forward;
			if (!await Move(tree, data, mover, dir) || !data.IsBack)
			{
				return;
			}
			clear();
			tree.DData.SetBoolean("Charge_IsBack", true);
			if (data.StayTime <= 0 || await tree.BattleField.FrameTimer.WaitAsync(Fix.FixHelper.MicroSec(data.StayTime)))
			{
				await Move(tree, data, mover, -dir);
			}
			tree.DData.SetBoolean("Charge_IsBack", false);
		}

		private static async ETTask<bool> Move(ETRuntimeTree tree, MoveData data, SubUnit mover, int dir)
		{
			Fix64 speed = data.Speed, moved = Fix64.zero, time = Fix64.zero, area = data.Area;
			Fix3 pos = tree.DData.QueryFix3("Charge_MovePos");
			while (moved < area && (data.LastTime <= 0 || time < data.LastTime))
			{
				if (!await tree.BattleField.FrameTimer.WaitAsync(FrameTimer.FrameMs))
				{
					return false;
				}
				time += s_Frame;
				speed += data.Acceleration * s_Frame;
				Fix64 step = speed * s_Frame;
				if (step <= 0)
				{
					break;
				}
				if (step > area - moved)
				{
					step = area - moved;
				}
				moved += step;
				tree.DData.Set("Charge_LastMovePos", pos);
				pos.x += step * dir;
				tree.DData.Set("Charge_MovePos", pos);
				if (mover != null)
				{
					mover.Position = Fix3.New(pos.x, mover.Position.y);
				}
			}
			return true;
		}
	}
}
