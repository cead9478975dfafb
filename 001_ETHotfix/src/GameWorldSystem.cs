using ETModel;

namespace ETHotfix
{
	[ObjectSystem]
	public class GameWorldAwakeSystem : AwakeSystem<GameWorld>
	{
		public override void Awake(GameWorld self)
		{
			GameWorldSystem.LoadAsync(self).Coroutine();
		}
	}

	public static class GameWorldSystem
	{
		public static async ETTask LoadAsync(GameWorld self)
		{
			self.Game = await GameplayDomain.Create<GameWorldData>(App.DistId);
		}

		/// <summary>
		/// Whether the first-arrival board of the storey is full in the mode; a full board of a
		/// higher storey means the lower boards filled before it.
		/// </summary>
		public static bool CheckTrialRankMaxStorey(GameWorldData game, int storey, bool single)
		{
			return storey <= (single ? game.Profile.TrialRankMaxStoreySingle : game.Profile.TrialRankMaxStoreyAll);
		}

		/// <summary>
		/// Records that the storey's first-arrival board is full, and saves it.
		/// </summary>
		public static void SetTrialRankMaxStorey(GameWorldData game, int storey, bool single)
		{
			if (CheckTrialRankMaxStorey(game, storey, single))
			{
				return;
			}
			if (single)
			{
				game.Profile.TrialRankMaxStoreySingle = storey;
			}
			else
			{
				game.Profile.TrialRankMaxStoreyAll = storey;
			}
			game.SaveAsync().Coroutine();
		}
	}
}
