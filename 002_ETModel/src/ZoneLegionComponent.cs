/*
 * Singleton component holding legion gameplay data keyed by string.
 */
namespace ETModel;

//军团初始玩法,任务,事件(军团玩法领取X次奖励)
public class ZoneLegionComponent : SingleComponent<ZoneLegionComponent>
{
    public Dictionary<string, DData> Datas = new();
}
