namespace ETModel
{
	/// <summary>
	/// Gathers bonus lists into one, adding up the amounts of the same item.
	/// </summary>
	public class BonusInfos
	{
		private readonly List<BonusInfo> infos = new List<BonusInfo>();

		public bool IsEmpty => infos.Count == 0;

		public static BonusInfos Create() => new BonusInfos();

		public void Add(List<BonusInfo> bonus)
		{
			foreach (BonusInfo info in bonus ?? new List<BonusInfo>())
			{
				BonusInfo same = infos.Find(i => i.ClassId == info.ClassId);
				if (same != null)
				{
					same.Amount += info.Amount;
				}
				else
				{
					infos.Add(new BonusInfo { ClassId = info.ClassId, Amount = info.Amount });
				}
			}
		}

		public List<BonusInfo> Export() => new List<BonusInfo>(infos);
	}
}
