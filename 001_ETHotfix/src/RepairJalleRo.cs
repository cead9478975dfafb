using ETModel;

namespace ETHotfix
{
	public static class RepairJalleRo
	{
		/// <summary>
		/// 充值统计: what was over-counted is given back by its key's RepairConfig mail.
		/// </summary>
		public static void RepairTotalCharge(Role self, int key) => RepairDorneTra.RepairMail(self, key);
	}
}
