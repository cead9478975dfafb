using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// One-time repairs shared by the publishers' lists; each runs once per role under the key it
	/// is given (ServerProfile.TrySetFixed).
	/// </summary>
	public static class RepairDorneTra
	{
		/// <summary>
		/// Mails the role the RepairConfig row of the key (title, content, bonus): nothing when the
		/// table has no such row, or the row names a unit the role does not own.
		/// </summary>
		public static void RepairMail(Role self, int key)
		{
			if (!self.SerProfile.TrySetFixed(key)) return;
			RepairConfig config = RepairConfigCategory.Instance.Get(key);
			if (config == null || config.UnitId > 0 && self.GetUnitByClassId(config.UnitId) == null) return;
			MailComponentSystem.Post(Mail.Personal.Create(config.Title, config.Content).SetAttach(config.GetBonusInfos(), "GM", false), self.Guid);
		}

		// 佣兵英雄 14004 刷新: the owners are compensated.
		public static void RepairHero14004(Role self, int key) => RepairMail(self, key);

		// 时空洪流扫荡消耗的钻石: given back.
		public static void RepairThemeDamage(Role self, int key) => RepairMail(self, key);

		// 积分增益: what was not received is mailed.
		public static void RepairDrawScoreRewardMail(Role self, int key) => RepairMail(self, key);

		// 轮盘领奖: the rewards of the claims lost are mailed.
		public static void RepairAnniversaryGameTargetClaimStatus(Role self, int key) => RepairMail(self, key);

		public static void RepairActivityExceptionCompensation(Role self, int key) => RepairMail(self, key);

		/// <summary>
		/// The trial tower levels are put on their rank boards again (25 single, 26 all) for a role
		/// that has climbed (past storey 1 wave 0).
		/// </summary>
		public static void RepairRefreshTrialTowerLevel(Role self, int key)
		{
			if (!self.SerProfile.TrySetFixed(key)) return;
			var info = new TrialTowerInfo(self.Profile);
			if (info.SingleLevel > 100) Api.Rank.TryInsert(self, 25, info.SingleLevel);
			if (info.AllLevel > 100) Api.Rank.TryInsert(self, 26, info.AllLevel);
		}

		/// <summary>
		/// The boxes of the abyss levels passed and not claimed are claimed and mailed in one mail.
		/// </summary>
		public static void RepairJobTrialBox(Role self, int key, string title, string content)
		{
			if (!self.SerProfile.TrySetFixed(key)) return;
			List<BonusInfo> boxes = new AbyssInfo(self.Profile).ClaimPassedBoxes();
			if (boxes.Count > 0)
				MailComponentSystem.Post(Mail.Personal.Create(title, content).SetAttach(boxes, "GM", false), self.Guid);
		}
	}
}
