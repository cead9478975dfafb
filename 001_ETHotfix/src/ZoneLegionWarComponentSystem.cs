using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Loads the zone's (App.AppId) legion war, whose lookups the component answers.
    /// </summary>
    [ObjectSystem]
    public class ZoneLegionWarComponentAwakeSystem : AwakeSystem<ZoneLegionWarComponent>
    {
        public override void Awake(ZoneLegionWarComponent self)
        {
            ZoneLegionWarComponentSystem.LoadAsync(self).Coroutine();
        }
    }

    public static class ZoneLegionWarComponentSystem
    {
        public static async ETTask LoadAsync(ZoneLegionWarComponent self)
        {
            self.Data = await GameplayDomain.Create<ZoneLegionWar>(App.AppId);
        }
    }
}
