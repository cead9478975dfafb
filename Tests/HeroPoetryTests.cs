/*
 * Checks the HeroPoetryLevelConfigCategory queries against a player's progress. The test logs in a
 * new player, writes a "heroPoetry" bit mask and TotalPassLevel, saves the role and closes the
 * session, then logs in again so the queries read the reloaded player. Later steps change the live
 * profile without saving, to move it across the hero and chapter unlock lines. The player's keys
 * are deleted in a finally block.
 */
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The hero poetry table's queries for a logged-in player's saved progress.
	/// </summary>
	[Collection("Program")]
	public class HeroPoetryTests
	{
		private readonly ProgramFixture fixture;

		public HeroPoetryTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Removing the session from NetworkComponent ends the login, so the next Login loads the
		/// player afresh.
		/// </summary>
		private static void Close(Session session) => Game.Scene.GetComponent<NetworkComponent>().Remove(session.InstanceId);

		[Fact]
		public async Task QueriesFollowTheSavedProgress()
		{
			string guid = "hp" + Random.Shared.Next(1000000, int.MaxValue);
			try
			{
				await this.fixture.Run(async () =>
				{
					HeroPoetryLevelConfigCategory table = HeroPoetryLevelConfigCategory.Instance;
					Session session = await this.fixture.Login(guid);
					Player player = PlayerComponent.Instance.Get(RadixHelper.UID(guid));
					Assert.Equal(2, table.GetChapterNum(1));
					// The same hero and chapter give different maps for the second and third
					// arguments.
					Assert.Equal(14, table.GetMap(player, 1, 2, 2));
					Assert.Equal(1, table.GetMap(player, 1, 2, 3));
					Assert.True(table.IsUnlock(player, 1, 1));
					Assert.True(table.Get(1001).IsCanBattle(player));
					Assert.False(table.Get(1002).IsCanBattle(player));
					Assert.False(table.CheckHeroUnlock(player, 2));
					Assert.Equal(1, table.GetNewHeroId(player));

					// Chapter 1 cleared (levels 1 and 2), 9 levels passed in all.
					player.Profile.SetData("heroPoetry", new DData("1:1", 0b110L));
					player.Profile.TotalPassLevel = 9;
					// Saving before the second login is what makes the reloaded player carry this
					// progress.
					await player.Role.SaveAsync();
					Close(session);

					session = await this.fixture.Login(guid);
					player = PlayerComponent.Instance.Get(RadixHelper.UID(guid));
					Assert.False(table.Get(1001).IsCanBattle(player));
					Assert.True(table.Get(1003).IsCanBattle(player));
					Assert.True(table.CheckChapterOver(player, 1, 1));
					// Chapter 2 is locked at 9 passed levels and opens at 10. This change is in
					// memory only.
					Assert.False(table.IsUnlock(player, 1, 2));
					player.Profile.TotalPassLevel = 10;
					Assert.True(table.IsUnlock(player, 1, 2));
					Assert.False(table.CheckHeroBattleOver(player, 1));

					// Hero 1 done: hero 2 is next, its first chapter needs 20 levels passed.
					player.Profile.SetData("heroPoetry", new DData("1:1", 0b110L, "1:2", 0b110L));
					Assert.True(table.CheckHeroUnlock(player, 2));
					Assert.Equal(2, table.GetNewHeroId(player));
					Assert.False(table.IsUnlock(player, 2, 1));
					player.Profile.TotalPassLevel = 20;
					Assert.True(table.IsUnlock(player, 2, 1));

					player.Profile.SetData("heroPoetry", new DData("1:1", 0b110L, "1:2", 0b110L, "2:1", 0b10L));
					// With hero 2 started but not finished, GetNewHeroId gives 1 while
					// GetNewHeroIdEx gives 2.
					Assert.Equal(1, table.GetNewHeroId(player));
					Assert.Equal(2, table.GetNewHeroIdEx(player));
					Close(session);
				});
			}
			finally
			{
				// Removes every key under the guid, even when an assertion failed.
				ProgramFixture.DeleteKeys($"{guid}:*");
			}
		}
	}
}
