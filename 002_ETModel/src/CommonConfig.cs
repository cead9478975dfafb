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

		/// <summary>
		/// 跨服天梯: the daily settlement, seconds from the day's start.
		/// </summary>
		public const int ZoneDanSettleTime = 22 * 3600;

		/// <summary>
		/// 全服杯赛: rounds of a week's cup, one a day from Tuesday at ZoneCupRoundTime seconds
		/// from the day's start; a win scores ZoneCupWinScore; the rank board lists ZoneCupRankSize.
		/// </summary>
		public const int ZoneCupRounds = 5;
		public const int ZoneCupRoundTime = 20 * 3600;
		public const int ZoneCupWinScore = 3;
		public const int ZoneCupRankSize = 100;

		/// <summary>
		/// 全服杯赛投票: votes are paid in this item; a right vote gets ZoneCupVoteOdds times back.
		/// </summary>
		public const int ZoneCupVoteItem = 1403;
		public const int ZoneCupVoteOdds = 2;

		/// <summary>
		/// 一骑当先: the daily settlement (seconds from the day's start), the challengers listed, a
		/// duel's longest time, the reports kept, the rank board's size and the ZoneDanRewardConfig
		/// Type of the sweep rewards.
		/// </summary>
		public const int DestinyArenaSettleTime = 22 * 3600;
		public const int DestinyArenaListSize = 5;
		public const int DestinyArenaBattleTime = 120;
		public const int DestinyArenaReports = 10;
		public const int DestinyArenaRankSize = 100;
		public const int DestinyArenaSweepType = 4;

		/// <summary>
		/// 周年庆骰子: the players offered as matches.
		/// </summary>
		public const int DiceMapMatchSize = 3;

		/// <summary>
		/// 众神之域: the daily blessing, seconds from the day's start; a battle's seconds to settle.
		/// </summary>
		public const int GodRegionBlessTime = 21 * 3600;
		public const int GodRegionBattleTime = 300;

		/// <summary>
		/// 万灯演武: the qualities of the three guard slots.
		/// </summary>
		public static readonly int[] WandengGuardSlotQualities = { 1, 2, 3 };

		/// <summary>
		/// Toughness can shorten a control by at most this part.
		/// </summary>
		public static readonly Fix64 MaxControlTimeReduce = Fix64.New(0.5);
	}
}
