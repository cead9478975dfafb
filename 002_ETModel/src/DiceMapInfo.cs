namespace ETModel
{
	/// <summary>
	/// A role's 周年庆骰子 dice-map state, kept in the profile field "dicemap".
	/// </summary>
	public class DiceMapInfo
	{
		private const string Key = "dicemap";

		private readonly PlayerProfile profile;

		public DiceMapInfo(PlayerProfile profile)
		{
			this.profile = profile;
		}

		/// <summary>
		/// What the center hands to a player who plays against this one: a copy of the state.
		/// </summary>
		public DData ExportMatchData() => new DData(profile.GetData(Key) ?? new DData());
	}
}
