namespace ETModel;

/// <summary>
/// The game server's side of the cross-server cup: Version is the cup the center last reset to
/// (kept in Redis hash "cupmatch" by dist); a role's cup part of another version is stale.
/// </summary>
public class CupMatchComponent : SingleComponent<CupMatchComponent>
{
	public long Version;
}
