using ETModel;

namespace ETHotfix
{
	[ObjectSystem]
	public class LegionComponentAwakeSystem : AwakeSystem<LegionComponent>
	{
		public override void Awake(LegionComponent self)
		{
			LegionSystem.LoadAsync(self).Coroutine();
		}
	}

	public static class LegionSystem
	{
		/// <summary>
		/// Loads the stored legions whose home server this is (legion:{guid}:{section}), so they are
		/// kept from the start.
		/// </summary>
		public static async ETTask LoadAsync(LegionComponent self)
		{
			foreach (string key in await Redis.USER.ScanKeysAsync("legion:*"))
			{
				string guid = key.Split(':')[1];
				if (Legion.IsHome(guid))
				{
					await Legion.LoadAsync(guid);
				}
			}
		}

		/// <summary>
		/// A legion of the zone, this server's or another's (they share the store); null when
		/// nothing of it is stored.
		/// </summary>
		public static async ETTask<Legion> GetZoneLegionAsync(this LegionComponent self, string guid)
		{
			if (string.IsNullOrEmpty(guid))
			{
				return null;
			}
			Legion legion = await Legion.LoadAsync(guid);
			return string.IsNullOrEmpty(legion.Name) && legion.Members.Count == 0 ? null : legion;
		}
	}
}
