namespace ETModel
{
	/// <summary>
	/// The hero poetry levels a role has cleared, kept in the profile field "heroPoetry":
	/// {"maxId:chapter": bits of the cleared level ids}.
	/// </summary>
	public class HeroPoetryInfo
	{
		private const string Key = "heroPoetry";

		private readonly PlayerProfile profile;

		public HeroPoetryInfo(PlayerProfile profile)
		{
			this.profile = profile;
		}

		public bool CheckClearanceBit(int maxId, int chapter, int level)
		{
			return BitsHelper.CheckBit(profile.GetData(Key)?.QueryLong($"{maxId}:{chapter}") ?? 0, level);
		}
	}
}
