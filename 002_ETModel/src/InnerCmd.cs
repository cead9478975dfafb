namespace ETModel
{
	/// <summary>
	/// Inner commands a center server sends to the game servers of its zone.
	/// </summary>
	public enum InnerCmd : ushort
	{
		ZWandengSeal = 17402,
		ZWandengRankMail = 17403,
	}
}
