/*
 * Puts a target unit into the mutiny state for a set time through BuffHelper.AddMutiny and
 * BattleUnit.SetMutinyUnit. When GetMutinyTime is negative, it also adds the buffs, fires the Buff
 * trigger, counts a mutiny ability on the skill's unit, may change that unit's animation, and
 * retains the release. It then installs MutinyOverAction to undo these steps. Otherwise only the
 * duration is set again.
 */
using ETModel;
using NPBehave;
using System.Collections.Generic;
namespace ETHotfix
{
	[System.Serializable]
	[NodeMenuLabel("4_效果/倒戈")]
	public class NPMutiny : NPImpactData
	{
		[CustomLabel("时长")]
		public float Time;
		[SerializeFieldList(EmptyLabel = "无", CustomLabel = "增益")]
		public SingleBuffDataList BuffList;
		[SerializeReference, Reference]
		public NPChangeAnim ChangeAnim = new NPChangeAnim();

		protected override void OnInit()
		{
			var buffList = BuffList?.List;
			if (buffList != null)
			{
				for (int i = 0; i < buffList.Count; i++)
				{
					var buffData = buffList[i];
					SingleComponent<SkillHelper>.Instance.InitBuffId(this.RuntimeTree, buffData);
				}
			}
		}
		public async override ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
		{
			if (UnAvailable)
			{
				return false;
			}

			if (target == null || target.IsDie)
			{
				return true;
			}
			ETRuntimeTree runtimeTree = OwnerRuntimeTree as ETRuntimeTree;
			DData releaseData = battleField.SkillRelease.Get(releaseID);
			SkillData skillData = releaseData.Query<SkillData>("SkillData");
			Fix64 lastTime = Time;
			// If AddMutiny refuses, the node still succeeds and does nothing more.
			if (!SingleComponent<BuffHelper>.Instance.AddMutiny(target, skillData.Unit))
			{
				return true;
			}
			// Only on this path are buffs, triggers and the end action set up, so a repeat cast
			// does not stack them.
			if (battleField.BattleUnit.GetMutinyTime(target.Id) < 0)
			{
				SingleComponent<SkillHelper>.Instance.AddBuffs(runtimeTree, skillData, target, BuffList?.List, skillData.Unit);
				// IsAdd is true for this start trigger and is set false before the matching end
				// trigger.
				releaseData.SetBoolean("IsAdd", true);
				skillData.SkillComponent?.OnTriggerSkill(RefTriggerType.Buff, releaseID, target);
				skillData.Unit.UnitData.Ability.AddAbility(AbilityTag.倒戈状态, 1);
				bool existAnim = !string.IsNullOrEmpty(ChangeAnim.IdleAnim);
				// MutinyNum is read after the ability is added; the animation changes only when
				// ChangeAnim has an IdleAnim.
				if (existAnim && skillData.Unit.UnitData.MutinyNum > 0)
				{
					await ChangeAnim.Execute(battleField, releaseID, skillData.Unit);
				}
				// Keeps the release data alive until the RefRelease at the end of
				// MutinyOverAction.
				battleField.SkillRelease.RefRetain(releaseID);
				// Assigning replaces any end action already stored on this target.
				target.UnitData.MutinyOverAction = () => 
				{
					SingleComponent<SkillHelper>.Instance.RemoveBuffs(target, BuffList?.List, true);
					if (GlobalConstant.PrintBattleLog)
					{
						battleField.BattleInfo.AddLog($"[{SingleComponent<UnitHelper>.Instance.GetUnitFullName(target.UnitId)}]结束倒戈", target.IsEnemy);
					}
					// Buffs are removed and the end is logged before this check, so they happen
					// even when the release or the skill is gone.
					if(battleField.UnAvailableSkill(releaseID) || skillData.IsDisposed)
					{
						return;
					}
					if (skillData.Unit?.UnitData != null)
					{
						skillData.Unit.UnitData.Ability?.SubAbility(AbilityTag.倒戈状态, 1);
						// The animation is reset only when MutinyNum is 0 or less. For states up
						// to Run the current state is applied again.
						if (existAnim && skillData.Unit.UnitData.MutinyNum <= 0)
						{
							SingleComponent<SkillHelper>.Instance.ResetAnim(skillData.Unit);
							if(skillData.Unit.UnitState <= UnitState.Run)
							{
								skillData.Unit.SetUnitState(skillData.Unit.UnitState, null, true);
							}
						}
					}
					skillData.SkillComponent?.OnTriggerSkill(RefTriggerType.AfterMutiny, releaseID, target);
					if (battleField.UnAvailableSkill(releaseID))
					{
						return;
					}
					releaseData.SetBoolean("IsAdd", false);
					skillData.SkillComponent?.OnTriggerSkill(RefTriggerType.Buff, releaseID, target);
					battleField.SkillRelease?.RefRelease(releaseID);
				};
			}

			if (GlobalConstant.PrintBattleLog)
			{
				battleField.BattleInfo.AddLog($"[{SingleComponent<UnitHelper>.Instance.GetUnitFullName(target.UnitId)}]倒戈: {lastTime}秒", target.IsEnemy);
			}
			// Runs on first and repeat casts alike, so a repeat sets the duration to Time again.
			battleField.BattleUnit.SetMutinyUnit(target.Id, lastTime, skillData.UnitIID);
			return true;
		}
		public override List<string> GetAllModels()
		{
			List<string> models = new List<string>();
			if (BuffList != null)
			{
				foreach (var buffData in BuffList)
				{
					models.AddRange(buffData.GetAllModels(buffData));
				}
			}
			return models;
		}
		public override List<string> GetSkins()
		{
			List<string> skins = new List<string>();
			if (BuffList != null)
			{
				foreach (var buffData in BuffList)
				{
					skins.AddRange(buffData.GetSkins(buffData));
				}
			}
			return skins;
		}
	}
}
