namespace ETModel;

/// <summary>
/// The game server's side of 天神异域杯: Version is the cup the center last reset to (kept in
/// Redis hash "destinycupmatch" by dist); a role's cup part of another version is stale.
/// </summary>
public class DestinyArenaCupMatchComponent : SingleComponent<DestinyArenaCupMatchComponent>
{
	public long Version;
}
