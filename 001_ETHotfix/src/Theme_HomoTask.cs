using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// A shop activity: its rows are goods bought for CostItems x CostNums, and every purchase
	/// counts towards each of its tasks.
	/// </summary>
	public class Theme_HomoTask : Theme_ExpiredTask
	{
		/// <summary>
		/// Buys num of row no: pays the costs, gives the row's bonus num times and adds num to
		/// every task.
		/// </summary>
		public virtual string DoShop(Role role, int no, int num = 1)
		{
			var theme = role.GetTheme(Index);
			if (theme == null) return "Activity_Expired";

			var config = theme.GetConfig(no);
			if (config == null || num <= 0) return Localize.Data_Error;

			int[] items = config.CostItems ?? new int[0];
			for (int i = 0; i < items.Length; i++)
			{
				if (role.GetItemNum(items[i]) < (long)config.CostNums[i] * num) return Localize.NotEnough_Item;
			}
			for (int i = 0; i < items.Length; i++)
			{
				role.CostItem(items[i], (long)config.CostNums[i] * num, Name, true);
			}
			role.GiveBonus(config.GetBonusInfos().Select(b => new BonusInfo { ClassId = b.ClassId, Amount = b.Amount * num }).ToList(), Name);

			foreach (var pair in theme.GetTasks() ?? new Dictionary<int, ThemeTaskConfig>())
			{
				theme.AddTaskProgress(pair.Key, num, pair.Value.Task);
			}
			return null;
		}

		/// <summary>
		/// Claims every finished task not claimed yet.
		/// </summary>
		protected string DoBonusTasks(Role role)
		{
			var theme = role.GetTheme(Index);
			if (theme == null) return "Activity_Expired";

			foreach (var pair in theme.GetTasks() ?? new Dictionary<int, ThemeTaskConfig>())
			{
				if (theme.IsTaskBonused(pair.Key) || !theme.IsTaskFinish(pair.Key)) continue;
				theme.SetTaskBonused(pair.Key);
				role.GiveBonus(pair.Value.GetBonusInfos(), Name);
				LogTask(role, pair.Key, false, false);
			}
			return null;
		}
	}
}
