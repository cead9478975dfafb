using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// A game client's command, found by GetMsgID(). A subclass overrides the overload it needs:
	/// the Player one, or the Role one that the Player one hands on to.
	/// </summary>
	public abstract class RoleCommand
	{
		private static Dictionary<ushort, RoleCommand> commands;

		public abstract ushort GetMsgID();

		public virtual ETTask<DData> ProcessCommand(Player player, DData args)
		{
			return ProcessCommand(player.Role, args);
		}

		public virtual ETTask<DData> ProcessCommand(Role role, DData args)
		{
			throw new NotSupportedException($"{GetType().Name} overrides no ProcessCommand");
		}

		/// <summary>
		/// Runs the command of msgId for the player and saves the role; the reply carries the
		/// player's extra messages under "extra".
		/// </summary>
		public static async ETTask<DData> Dispatch(Player player, ushort msgId, DData args)
		{
			if (commands == null)
			{
				commands = new Dictionary<ushort, RoleCommand>();
				foreach (Type type in Game.EventSystem.AllTypes)
				{
					if (!type.IsAbstract && typeof(RoleCommand).IsAssignableFrom(type))
					{
						var command = (RoleCommand)Activator.CreateInstance(type);
						commands.Add(command.GetMsgID(), command);
					}
				}
			}
			if (!commands.TryGetValue(msgId, out RoleCommand handler))
			{
				throw new RpcException(InnerCommand.ERR_UnknownMsgID, $"unknown command {msgId}");
			}
			if (handler is LegionCommand && !player.Role.Legion.IsJoin)
			{
				return ResponseUtil.CommonError(Localize.Legion_NotJoin);
			}
			DData result = await handler.ProcessCommand(player, args);
			await player.Role.SaveAsync();
			List<DData> extra = player.TakeExtraMessages();
			if (result != null && extra.Count > 0)
			{
				result.Set("extra", extra);
			}
			return result;
		}
	}

	/// <summary>
	/// A command about the role's legion: Dispatch refuses it (Legion_NotJoin) for a role in none.
	/// </summary>
	public abstract class LegionCommand : RoleCommand
	{
	}

	/// <summary>
	/// A client's first frame: loads its role (or starts an empty one) and makes it the session's
	/// player.
	/// </summary>
	[MessageHandler(AppType.Game)]
	public class C2G_LoginHandler : AMHandler<C2G_Login>
	{
		protected override ETTask Run(Session session, C2G_Login message)
		{
			return session.Reply(message.RpcId, async () =>
			{
				if (session.GetComponent<Player>() != null)
				{
					throw new RpcException(InnerCommand.ERR_Exception, "already logged in");
				}
				Role role = await Role.LoadAsync(message.Guid);
				if (session.IsDisposed)
				{
					return null;
				}
				session.AddComponent<Player, Role>(role);
				await RoleLoadSystem.Load(role);
				role.Player.Initialized = true;
				ThemeComponent.Instance?.Refresh(role);
				await WandengService.RefreshDaily(role);
				role.CheckCharges();
				await role.SaveAsync();
				return new DData("guid", role.Guid);
			});
		}
	}

	[MessageHandler(AppType.Game)]
	public class C2G_CommandHandler : AMHandler<C2G_Command>
	{
		protected override ETTask Run(Session session, C2G_Command message)
		{
			return session.Reply(message.RpcId, () =>
			{
				Player player = session.GetComponent<Player>() ?? throw new RpcException(InnerCommand.ERR_Exception, "not logged in");
				return RoleCommand.Dispatch(player, message.MsgID, message.Data is { Length: > 0 } data ? DData.FromBytes(data) : new DData());
			});
		}
	}
}
