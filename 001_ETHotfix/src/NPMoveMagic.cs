/*
 * Drives a move effect for the owning behaviour tree through SkillHelper.DoMoveTask, while an
 * update action registered with the battle calls MoveUpdateAction for units. DoArray offsets the
 * start by half of Data.Area and seeds the Charge_ position keys. It registers the update action,
 * awaits the move, then removes the action and returns the pooled dictionary the update shares
 * with the move's callback. GetAllModels and GetSkins gather resource names from the move data and
 * both buff lists.
 */
using ETModel;
using NPBehave;
using System;
using System.Collections.Generic;
namespace ETHotfix
{
	[System.Serializable]
	[NodeMenuLabel("4_效果/移动魔法")]
	public class NPMoveMagic : NPImpactData
	{
		[CustomLabel("数据")]
		public MoveData Data = new MoveData();
		[SerializeReference]
		[Reference]
		public NPGetSkillTarget SelectData = new NPGetSkillTarget();
		[CustomLabel("缓存终点位置")]
		public bool IsEndPos;
		/// <summary>
		/// Resolves buff ids for both lists against the runtime tree before any move; null lists
		/// are skipped.
		/// </summary>
		protected override void OnInit()
		{
			var buffList = Data.BuffList?.List;
			if (buffList != null)
			{
				for (int i = 0; i < buffList.Count; i ++)
				{
					var buffData = buffList[i];
					SingleComponent<SkillHelper>.Instance.InitBuffId(this.RuntimeTree, buffData);
				}
			}
			buffList = Data.BackBuffList?.List;
			if (buffList != null)
			{
				for (int i = 0; i < buffList.Count; i++)
				{
					var buffData = buffList[i];
					SingleComponent<SkillHelper>.Instance.InitBuffId(this.RuntimeTree, buffData);
				}
			}
		}
		protected override bool IsChangePos => true;
		public override bool IsArray => true;
		public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
		{
            if (UnAvailable)
            {
                return false;
            }
            // On a non-logic battle field the display side starts as a coroutine that is not
            // awaited, so the logic below runs alongside it.
            if (!battleField.IsLogic)
			{
				DoSub(battleField, D_ExecuteArray(battleField, releaseID, targets), ReleaseId).Coroutine();
			}
			var runtimeTree = OwnerRuntimeTree as ETRuntimeTree;
			DData releaseData = battleField.SkillRelease.Get(releaseID);
			SkillData skillData = releaseData.Query<SkillData>("SkillData");
			Fix3 position = runtimeTree.DData.QueryFix3("Position");
			// Half the area scaled by skillData.Forward: Area 4 with Forward 1 gives 2, so the
			// start sits 2 before Position on x; a negative Forward moves it to the other side.
			Fix64 harfArea = Data.Area / 2 * skillData.Forward;
			Fix3 startPos = position;
			if (Data.Area > 0)
			{
				startPos.x -= harfArea;
			}
			var updateDict = Pools.GetDict<long, Fix64>();
			runtimeTree.DData.Set("Charge_LastMovePos", startPos);
			runtimeTree.DData.Set("Charge_MovePos", startPos);
			Action action = () =>
			{
				updateDict.Clear();
			};
			Action<SubUnit> updateAction = (target) => 
			{
				SingleComponent<SkillHelper>.Instance.MoveUpdateAction(runtimeTree, Data, target, SelectData, updateDict);
			};
			// A fresh id pairs the add and remove messages, so the remove targets only this
			// action.
			long actionId = battleField.IDGenerater.Get();
			battleField.MsgManager.Publish("AddBattleUpdateAction", actionId, updateAction);
			await SingleComponent<SkillHelper>.Instance.DoMoveTask(runtimeTree, Data, action);
			battleField.MsgManager.Publish("RemoveBattleUpdateAction", actionId);
			// The dictionary is released only after the update action has been removed, so the
			// action never touches a returned dictionary.
			Pools.Release(updateDict);
			if (UnAvailable)
			{
				return false;
			}
			// Adding harfArea back undoes the start offset. Example: Position x 10 and harfArea 2
			// give a start of 8 and an end of 10, with Position's y and z.
			if(IsEndPos && Data.Area > 0)
			{
				startPos.x += harfArea;
				runtimeTree.SetPosition(startPos);
			}
			await ETTask.CompletedTask;
			return true;
		}
		/// <summary>
		/// Effect and HitEffect are added even when empty. Skin-prefixed names are added only for
		/// non-empty ones: skins "a" and "b" with Effect "fx" add "afx" and "bfx".
		/// </summary>
		public override List<string> GetAllModels()
		{
			List<string> models = new List<string>();
			if(Data != null)
			{
				models.Add(Data.Effect);
				models.Add(Data.HitEffect);

				if (Data.Skins != null && Data.Skins.Count > 0)
				{
					for (int i = 0; i < Data.Skins.Count; i++)
					{
						if (!string.IsNullOrEmpty(Data.Effect))
						{
							models.Add($"{Data.Skins[i]}{Data.Effect}");
						}
						if (!string.IsNullOrEmpty(Data.HitEffect))
						{
							models.Add($"{Data.Skins[i]}{Data.HitEffect}");
						}
					}
				}
				if(Data.BuffList != null)
				{
					foreach (var buffData in Data.BuffList)
					{
						models.AddRange(buffData.GetAllModels(buffData));
					}
				}
				if (Data.BackBuffList != null)
				{
					foreach (var buffData in Data.BackBuffList)
					{
						models.AddRange(buffData.GetAllModels(buffData));
					}
				}
			}			
			return models;
		}
		/// <summary>
		/// Duplicates between the move skins and the buff skins are kept.
		/// </summary>
		public override List<string> GetSkins()
		{
			List<string> skins = new List<string>();
			if (Data?.Skins != null)
			{
				skins.AddRange(Data.Skins);
			}
			if (Data?.BuffList != null)
			{
				foreach (var buffData in Data.BuffList)
				{
					skins.AddRange(buffData.GetSkins(buffData));
				}
			}
			if (Data?.BackBuffList != null)
			{
				foreach (var buffData in Data.BackBuffList)
				{
					skins.AddRange(buffData.GetSkins(buffData));
				}
			}
			return skins;
		}
	}
}
