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
	/// A zone rank board handler, held by ZoneRankComponent.
	/// </summary>
	public abstract class IZoneRankHandler
	{
	}
}
