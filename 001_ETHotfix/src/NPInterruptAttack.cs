/*
 * Sets InterruptAttack on a living target's UnitData and always succeeds; a missing or dead target
 * is skipped, and nothing here clears the flag.
 */
using ETModel;
using NPBehave;
namespace ETHotfix
{
	[System.Serializable]
	[NodeMenuLabel("4_效果/打断普攻")]
	public class NPInterruptAttack : NPImpactData
	{
		[CustomLabel("是否释放者")]
		public bool IsSelf;
		
		protected override void OnInit()
		{
			IsSelfTarget = IsSelf;
		}
		public async override ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
		{
			if (target == null || target.IsDie)
			{
				return true;
			}
			target.UnitData.InterruptAttack = true;
			return true;
		}
	}
}
