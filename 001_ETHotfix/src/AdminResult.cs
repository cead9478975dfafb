using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// A web admin answer is {code, ...}; code 0 is success.
	/// </summary>
	public static class AdminResult
	{
		public static bool IsSuccess(DData result) => result != null && result.QueryInt("code", -1) == 0;
	}
}
