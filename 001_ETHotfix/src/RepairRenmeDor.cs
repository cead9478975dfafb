/*
 * Routes compensation repairs to the shared mailing repair, so each result depends only on the key
 * it is called with.
 */
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// Compensation repairs: each mails its key's RepairConfig row once (RepairDorneTra.RepairMail).
	/// </summary>
	public static class RepairRenmeDor
	{
		/// <summary>
		/// Each key is marked fixed separately, so with distinct keys a role can get all four
		/// emblem mails.
		/// </summary>
		public static void RepairUnitEmblem(Role self, int key) => RepairDorneTra.RepairMail(self, key);

		public static void RepairUnitEmblem2(Role self, int key) => RepairDorneTra.RepairMail(self, key);

		public static void RepairUnitEmblem3(Role self, int key) => RepairDorneTra.RepairMail(self, key);

		public static void RepairUnitEmblem4(Role self, int key) => RepairDorneTra.RepairMail(self, key);

		public static void RepairCollectionAndCastleSkill(Role self, int key) => RepairDorneTra.RepairMail(self, key);
	}
}
