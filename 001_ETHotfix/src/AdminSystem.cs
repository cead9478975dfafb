using ETModel;

namespace ETHotfix
{
	public static class AdminSystem
	{
		/// <summary>
		/// Has the web admin backend run the operation {cmd, args} and gives back its answer.
		/// </summary>
		public static ETTask<DData> Handle(AdminComponent self, DData args)
		{
			return WebAdminSystem.Request(SingleComponent<WebAdminComponent>.Instance, args.QueryString("cmd"), args.QueryData("args"));
		}
	}
}
