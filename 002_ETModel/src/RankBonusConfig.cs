namespace ETModel
{
	/// <summary>
	/// A rank reward row: the ranks Max..Min (Min 0: every rank from Max on) of the rank group
	/// Group get the row's bonus.
	/// </summary>
	public class RankBonusConfig : IConfig
	{
		public virtual int Group { get; protected set; }

		public virtual int Max { get; protected set; }

		public virtual int Min { get; protected set; }

		/// <summary>
		/// The bonus as mail attachments {id, num}.
		/// </summary>
		public DData[] GetBonusList() => (GetBonusInfos() ?? new List<BonusInfo>()).Select(b => BonusInfo.Export(b.ClassId, b.Amount)).ToArray();
	}

	public abstract class RankBonusConfigCategory : ACategory<RankBonusConfig>
	{
		public bool IsSupport(int group) => Values.Any(c => c.Group == group);

		/// <summary>
		/// The row of the group whose ranks hold rank, null when none.
		/// </summary>
		public RankBonusConfig GetRankBonus(int group, int rank) => Values.FirstOrDefault(c => c.Group == group && c.Max <= rank && (c.Min == 0 || rank <= c.Min));
	}

	/// <summary>
	/// A rank reward table of several groups, e.g. one group an activity.
	/// </summary>
	public abstract class RankGroupBonusConfigCategory : RankBonusConfigCategory
	{
	}
}
