/*
 * Builds client replies as DData, where success is an empty DData and an error is one holding an
 * "err" field with an error key. ErrType.IsSuccess reads a reply back by that same field, and
 * ErrType and Localize hold the key strings.
 */
namespace ETModel
{
	/// <summary>
	/// Replies to game clients: success is a DData without "err"; an error carries its Localize key
	/// under "err".
	/// </summary>
	public static class ResponseUtil
	{
		/// <summary>
		/// A property, so each read builds a new DData, and a caller adding fields to one reply
		/// leaves the others untouched.
		/// </summary>
		public static DData Success => new DData();

		public static DData CommonError(string errKey) => new DData("err", errKey);
	}

	public static class ErrType
	{
		/// <summary>
		/// nameof makes each constant equal its own name, e.g. Data_Error is "Data_Error".
		/// </summary>
		public const string Data_Error = nameof(Data_Error);
		public const string Activity_Over = nameof(Activity_Over);

		/// <summary>
		/// A null reply counts as failure, and any "err" field fails a reply whatever its value.
		/// </summary>
		public static bool IsSuccess(DData reply) => reply != null && !reply.ContainsKey("err");
	}

	/// <summary>
	/// The keys of the client's localized texts.
	/// </summary>
	public static class Localize
	{
		public const string Data_Error = nameof(Data_Error);
		public const string NotEnough_Item = nameof(NotEnough_Item);
		public const string Zodiac_MaxLevel = nameof(Zodiac_MaxLevel);
		public const string Battle_NotMatch = nameof(Battle_NotMatch);
		public const string Reward_Claimed = nameof(Reward_Claimed);
		public const string ZoneDan_NotJoin = nameof(ZoneDan_NotJoin);
		public const string ZoneDan_Busy = nameof(ZoneDan_Busy);
		public const string ZoneCup_Voted = nameof(ZoneCup_Voted);
		public const string Legion_NotJoin = nameof(Legion_NotJoin);
		public const string WildRoar_NotJoin = nameof(WildRoar_NotJoin);
		public const string WildRoar_Joined = nameof(WildRoar_Joined);
		public const string WildRoar_UseLimit = nameof(WildRoar_UseLimit);
		public const string GodRegion_NotHost = nameof(GodRegion_NotHost);
		public const string GodRegion_NotIn = nameof(GodRegion_NotIn);
		public const string GodRegion_Busy = nameof(GodRegion_Busy);
		public const string GodRegion_State = nameof(GodRegion_State);
		public const string TacticalTrial_State = nameof(TacticalTrial_State);
	}
}
