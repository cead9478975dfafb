/*
 * Forwards the framework's Awake and Load callbacks for RankComponent to the component's own Awake
 * and Load extension methods.
 */
using ETModel;

namespace ETHotfix
{
	[ObjectSystem]
	public class RankComponentAwakeSystem : AwakeSystem<RankComponent>
	{
		public override void Awake(RankComponent self)
		{
			self.Awake();
		}
	}

	[ObjectSystem]
	public class RankComponentLoadSystem : LoadSystem<RankComponent>
	{
		public override void Load(RankComponent self)
		{
			self.Load();
		}
	}
}
