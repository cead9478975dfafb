using System.Text;
using ETModel;

namespace ETHotfix
{
	public static class WebAdminSystem
	{
		/// <summary>
		/// Runs cmd with args on the web admin backend (POST {Url}cmd/{cmd}, args as JSON).
		/// </summary>
		public static ETTask<DData> Request(WebAdminComponent self, string cmd, DData args)
		{
			return Post(self, "cmd/" + Uri.EscapeDataString(cmd ?? ""), args);
		}

		/// <summary>
		/// Records the operation as an AdminAuditLog under args._tid, then has the backend audit it
		/// (POST {Url}audit/{operation}); the caller judges the answer with AdminResult.IsSuccess.
		/// </summary>
		public static async ETTask<DData> Audit(WebAdminComponent self, string operation, DData args)
		{
			await Mongo.Admin.InsertAsync(new AdminAuditLog { Id = args.QueryString("_tid"), Operation = operation, Args = args.ToJson(), Time = DateMgr.Game.Now });
			return await Post(self, "audit/" + Uri.EscapeDataString(operation), args);
		}

		private static async ETTask<DData> Post(WebAdminComponent self, string path, DData args)
		{
			using var content = new StringContent((args ?? new DData()).ToJson(), Encoding.UTF8, "application/json");
			using HttpResponseMessage response = await self.Client.PostAsync(self.Url + path, content);
			response.EnsureSuccessStatusCode();
			return DData.RestoreJson(await response.Content.ReadAsStringAsync());
		}
	}
}
