// Stands in for the web admin backend, an outside HTTP server: served by this program's
// HttpComponent under /webadmin/, so App.WebAdminUrl reaches it by default.
using System.Net;

namespace ETModel
{
	[HttpHandler(AppType.Manager | AppType.Admin, "/webadmin/")]
	public class WebAdminServer : AHttpHandler
	{
		// The backend's settings, written by the Set command.
		private readonly DData values = new DData();

		/// <summary>
		/// POST cmd/{cmd} with the args as JSON: Set {key, value}, Get {key}; anything else is an
		/// unknown cmd.
		/// </summary>
		[Post("cmd/")]
		public async ETTask<DData> Command(string cmd, HttpListenerRequest request, HttpListenerResponse response, CpuProfiler profiler)
		{
			DData args = await GetRequestDataAsync(request) ?? new DData();
			string key = args.QueryString("key");
			switch (cmd)
			{
				case "Set":
					this.values.Set(key, args["value"]);
					return new DData("code", 0, "key", key, "value", this.values[key]);
				case "Get":
					return new DData("code", 0, "key", key, "value", this.values[key]);
				default:
					return new DData("code", 1, "msg", $"unknown cmd {cmd}");
			}
		}

		/// <summary>
		/// POST audit/{operation} with a batch mail as JSON: passes when it names its receivers
		/// (roles) and has a title.
		/// </summary>
		[Post("audit/")]
		public async ETTask<DData> Audit(string operation, HttpListenerRequest request, HttpListenerResponse response, CpuProfiler profiler)
		{
			DData mail = await GetRequestDataAsync(request) ?? new DData();
			List<string> roles = mail.QueryStringList("roles");
			if (roles == null || roles.Count == 0 || string.IsNullOrEmpty(mail.QueryString("title")))
			{
				return new DData("code", 2, "msg", "refused: no receivers or title", "operation", operation);
			}
			return new DData("code", 0, "operation", operation, "tid", mail.QueryString("_tid"), "count", roles.Count);
		}
	}
}
