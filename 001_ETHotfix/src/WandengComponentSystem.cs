using ETModel;

namespace ETHotfix
{
	[ObjectSystem]
	public class WandengComponentAwakeSystem : AwakeSystem<WandengComponent>
	{
		public override void Awake(WandengComponent self)
		{
			WandengComponentSystem.LoadAsync(self).Coroutine();
		}
	}

	public static class WandengComponentSystem
	{
		private const int RetrySeconds = 10;

		/// <summary>
		/// Loads the game server's deliveries and departures; from then on, every RetrySeconds a
		/// delivery still pending and not on its way is sent again.
		/// </summary>
		public static async ETTask LoadAsync(WandengComponent self)
		{
			WandengGameData data = await GameplayDomain.Create<WandengGameData>(App.DistId);
			if (self.IsDisposed)
			{
				return;
			}
			self.Data = data;
			self.Initialized = true;
			self.Scanner = Scanner.Start(RetrySeconds, () => Retry(self), nameof(WandengComponent));
		}

		private static void Retry(WandengComponent self)
		{
			foreach (string key in self.Data.Delivery.Pending.Keys.ToArray())
			{
				if (!self.Sending.ContainsKey(key))
				{
					WandengGameBridge.Deliver(key).Coroutine();
				}
			}
		}
	}
}
