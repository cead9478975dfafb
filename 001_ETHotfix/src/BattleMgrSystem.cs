/*
 * Hooks BattleMgr into the entity system: its Awake and per-frame Update events call the manager's
 * own Awake and Update.
 */
using ETModel;

namespace ETHotfix
{
	[ObjectSystem]
	public class BattleMgrAwakeSystem : AwakeSystem<BattleMgr>
	{
		public override void Awake(BattleMgr self)
		{
			self.Awake();
		}
	}

	[ObjectSystem]
	public class BattleMgrUpdateSystem : UpdateSystem<BattleMgr>
	{
		public override void Update(BattleMgr self)
		{
			self.Update();
		}
	}
}
