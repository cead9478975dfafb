using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// Runs a record pushed to a role (e.g. by another server while the role was offline); found
	/// by Name.
	/// </summary>
	public abstract class IPushHandler
	{
		private static Dictionary<string, IPushHandler> handlers;

		public abstract string Name { get; }

		public abstract ETTask Run(Role role, DData args);

		/// <summary>
		/// The records pushed to the role, the hash {guid}:push (field: a number giving the order,
		/// value: {Name, args}), are taken out and run, in order, by the handlers of their Name.
		/// A record without a handler, or whose handler fails, is logged and dropped.
		/// </summary>
		public static async ETTask RunPushed(Role role)
		{
			if (handlers == null)
			{
				handlers = new Dictionary<string, IPushHandler>();
				foreach (Type type in Game.EventSystem.AllTypes)
				{
					if (!type.IsAbstract && typeof(IPushHandler).IsAssignableFrom(type))
					{
						var handler = (IPushHandler)Activator.CreateInstance(type);
						handlers.Add(handler.Name, handler);
					}
				}
			}
			string key = RedisConst.GenerateKey(role.Guid, "push");
			Dictionary<string, string> records = await Redis.USER.GetHashAllAsync(key);
			if (records.Count == 0)
			{
				return;
			}
			await Redis.USER.RemoveMultiHashAsync(key, records.Keys.ToArray());
			foreach (var kv in records.OrderBy(kv => long.Parse(kv.Key)))
			{
				DData record = DData.RestoreJson(kv.Value);
				try
				{
					if (!handlers.TryGetValue(record.QueryString("Name") ?? "", out IPushHandler handler))
					{
						throw new InvalidOperationException("no push handler");
					}
					await handler.Run(role, record.QueryData("args") ?? new DData());
				}
				catch (Exception e)
				{
					Log.Error($"push {kv.Value} to {role.Guid}: {e}");
				}
			}
		}
	}

	/// <summary>
	/// What a role goes through once loaded (at login, or offline by PlayerComponent.GetOrLoad):
	/// the one-time repairs of this server's publisher (App.Publisher), then its pushed records.
	/// </summary>
	public static class RoleLoadSystem
	{
		public static async ETTask Load(Role role)
		{
			switch (App.Publisher)
			{
				case "Hive":
					RepairHive.Execute(role);
					break;
				case "JP":
					RepairJP.Execute(role);
					break;
				default:
					RepairNone.Execute(role);
					break;
			}
			await IPushHandler.RunPushed(role);
		}
	}
}
