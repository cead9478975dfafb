namespace ETModel
{
	/// <summary>
	/// Fixed game settings.
	/// </summary>
	public static partial class CommonConfig
	{
		/// <summary>
		/// The waves of a trial tower storey that each of its stage rewards needs cleared.
		/// </summary>
		public static readonly int[] TrialTowerStageRewardIndex = { 4, 8, 12 };
	}
}
