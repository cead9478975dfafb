/*
 * Singleton component holding the reader and writer executors used for request handling.
 */
namespace ETModel;

public class DistServerComponent : SingleComponent<DistServerComponent>
{
    public CorExecutor Reader; //只读相应请求
    public CorExecutor Writer; //细分协程
}
