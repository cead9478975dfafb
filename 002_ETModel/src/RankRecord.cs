namespace ETModel
{
	public class RankRecord
	{
		public string Guid;
		public int Rank;
	}

	public class RankMember
	{
		public string Guid;
		public int Rank;
		public int Score;
	}

	/// <summary>
	/// An entry of a rank board, the member Guid.
	/// </summary>
	public interface IRankEntry
	{
		string Guid { get; }
	}

	/// <summary>
	/// A zone rank board handler, held by ZoneRankComponent.
	/// </summary>
	public abstract class IZoneRankHandler
	{
	}
}
