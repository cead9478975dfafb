namespace ETModel
{
	/// <summary>
	/// A server-to-server command: Handle's DData is the reply.
	/// </summary>
	public abstract class AInnerCommand
	{
		public abstract ushort MsgID { get; }

		public abstract ETTask<DData> Handle(DData args);
	}

	/// <summary>
	/// A one-way server-to-server notice.
	/// </summary>
	public abstract class AInnerMessage
	{
		public abstract ushort MsgID { get; }

		public ETTask Handle(DData args) => this.Process(args);

		protected abstract ETTask Process(DData args);
	}

	public static class InnerCommand
	{
		public const int ERR_UnknownMsgID = 1;
		public const int ERR_Exception = 2;
		public const int ERR_SessionDisposed = 3;

		private static readonly Dictionary<ushort, object> handlers = new Dictionary<ushort, object>();

		/// <summary>
		/// Finds every AInnerCommand and AInnerMessage of the registered assembly by its MsgID.
		/// </summary>
		public static void Load()
		{
			handlers.Clear();
			foreach (Type type in Game.EventSystem.AllTypes)
			{
				if (type.IsAbstract || !(typeof(AInnerCommand).IsAssignableFrom(type) || typeof(AInnerMessage).IsAssignableFrom(type)))
				{
					continue;
				}
				object handler = Activator.CreateInstance(type);
				ushort msgId = handler is AInnerCommand command ? command.MsgID : ((AInnerMessage)handler).MsgID;
				if (!handlers.TryAdd(msgId, handler))
				{
					throw new InvalidOperationException($"MsgID {msgId} is taken by both {handlers[msgId].GetType().Name} and {type.Name}");
				}
			}
		}

		/// <summary>
		/// Runs the handler of msgId; a notice gives an empty reply.
		/// </summary>
		public static async ETTask<DData> Dispatch(ushort msgId, DData args)
		{
			switch (handlers.GetValueOrDefault(msgId))
			{
				case AInnerCommand command:
					return await command.Handle(args);
				case AInnerMessage message:
					await message.Handle(args);
					return new DData();
				default:
					throw new RpcException(ERR_UnknownMsgID, $"unknown MsgID {msgId}");
			}
		}

		/// <summary>
		/// Sends a command to the server at "ip:port" and waits for its reply; an error reply
		/// throws RpcException.
		/// </summary>
		public static ETTask<DData> Send(string ipPort, ushort msgId, DData args)
		{
			Session session = Game.Scene.GetComponent<NetworkComponent>().Get(ipPort);
			return session.Call(new InnerRequest { MsgID = msgId, Data = args.ToBytes() });
		}
	}

	[MessageHandler(AppType.AllServer)]
	public class InnerRequestHandler : AMHandler<InnerRequest>
	{
		protected override ETTask Run(Session session, InnerRequest message)
		{
			return session.Reply(message.RpcId, () => InnerCommand.Dispatch(message.MsgID, message.Data is { Length: > 0 } data ? DData.FromBytes(data) : new DData()));
		}
	}
}
