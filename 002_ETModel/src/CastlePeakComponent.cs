namespace ETModel;

/// <summary>
/// The game server's side of 众神之域 (castle peak); the state is the center's and the roles'.
/// </summary>
public class CastlePeakComponent : SingleComponent<CastlePeakComponent>
{
}
