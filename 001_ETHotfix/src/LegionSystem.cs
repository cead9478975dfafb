using ETModel;

namespace ETHotfix
{
	public static class LegionSystem
	{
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
