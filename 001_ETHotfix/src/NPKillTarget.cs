/*
 * Kills a unit outright through ForceDead, crediting an attacker, and adds the damage it returns
 * to the release's CauseSkillDamage while the release still exists. Normally the tree's own unit
 * is credited with killing the target; IsRevert swaps the two, so the tree's own unit dies, and
 * nothing happens if it is already dead.
 */
using ETModel;
using NPBehave;
namespace ETHotfix
{
	[System.Serializable]
	[NodeMenuLabel("4_效果/击杀目标")]
	public class NPKillTarget : NPImpactData
	{
		[CustomLabel("是否反转")]
		public bool IsRevert;
		[CustomLabel("是否释放者")]
		public bool IsSelf;
		
		protected override void OnInit()
		{
			IsSelfTarget = IsSelf;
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
			SubUnit attacker = RuntimeTree.SubUnit;
			if (IsRevert)
			{
                (attacker, target) = (target, attacker);
				if(target.IsDie)
				{
					return true;
				}
			} 
			int dmg = target.ForceDead(attacker.Id, releaseID);
			if (!battleField.UnAvailableSkill(releaseID))
			{
				DData releaseData = battleField.SkillRelease.Get(releaseID);
				releaseData.AddInt("CauseSkillDamage", dmg);
			}			
			return true;
		}
	}
}
