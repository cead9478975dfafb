namespace ETModel
{
	/// <summary>
	/// A center server's command about one role of this game server, named by args.roleid: the
	/// online role, or the offline one loaded from Redis, is saved after Process; me is the roleid
	/// the center sent. An unknown role is an error reply.
	/// </summary>
	public abstract class AInnerZoneRoleCommand : AInnerCommand
	{
		public sealed override async ETTask<DData> Handle(DData args)
		{
			string me = args.QueryString("roleid");
			Player player = await PlayerComponent.Instance.GetOrLoad(RadixHelper.UID(me ?? ""));
			if (player == null)
			{
				throw new RpcException(InnerCommand.ERR_Exception, $"unknown role {me}");
			}
			DData reply = await this.Process(player.Role, me, args);
			await player.Role.SaveAsync();
			return reply;
		}

		protected abstract ETTask<DData> Process(Role role, string me, DData args);
	}
}
