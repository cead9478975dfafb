/*
 * Reads rows from the VoidClash hero, shop and task tables and the WelcomeBack charged table
 * through their category singletons. It checks the parsed arrays, scalar fields, task groups and
 * bonus lists. The test only reads, so it relies on the tables having been loaded when the program
 * started.
 */
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The VoidClash and WelcomeBack activity tables are loaded from Config/Theme at start.
	/// </summary>
	[Collection("Program")]
	public class VoidClashTests
	{
		public VoidClashTests(ProgramFixture fixture)
		{
		}

		[Fact]
		public void ThemeTablesLoadWithTheirRows()
		{
			Assert.Equal(new[] { 1, 2, 4 }, VoidClashHeroConfigCategory.Instance.Get(1).Heros);

			var shop = (VoidClashShopConfig)VoidClashShopConfigCategory.Instance.Configs[2];
			Assert.Equal(new[] { 5301, 5303 }, shop.CostItems);
			Assert.Equal(new[] { 50, 1 }, shop.CostNums);
			// Compares five shop fields at once as a tuple.
			Assert.Equal((3, 2, 1, 10, "vc_shop_2"), (shop.Loops, shop.BuyLimet, shop.BuyLimetValue, shop.Cond, shop.Icon));
			Assert.Equal(5304, shop.GetBonusInfos().Single().ClassId);

			VoidClashTaskConfigCategory tasks = VoidClashTaskConfigCategory.Instance;
			Assert.Equal(new[] { 1, 2 }, tasks.GetGroups());
			Assert.Equal((1, 2), tasks.GetBounds(1));
			var task = (VoidClashTaskConfig)tasks.Get(3);
			Assert.Equal((5401, 5, 1), (task.TaskId, task.Cond, task.SubId));
			Assert.Equal(3, task.GetBonusInfos().Count);

			ThemeConfig welcome = WelcomeBackChargedConfigCategory.Instance.Configs[2];
			Assert.IsType<WelcomeBackChargedConfig>(welcome);
			Assert.Equal(300, welcome.Cond);
			Assert.Equal(2, welcome.GetBonusInfos().Count);
		}
	}
}
