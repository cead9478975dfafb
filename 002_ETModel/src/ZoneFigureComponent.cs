/*
 * Singleton component holding per-member DData with an initial capacity of 521, members grouped by
 * page and a shared task.
 */
namespace ETModel;

public class ZoneFigureComponent : SingleComponent<ZoneFigureComponent>
{
    public Dictionary<string, DData> Datas = new(521);
    public Dictionary<int, HashSet<string>> DistDatas = new(); //分页分别签到过的成员
    public ShareTask Task;
}
