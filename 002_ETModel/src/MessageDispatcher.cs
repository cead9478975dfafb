/*
 * Builds, once at construction, the two-way map between [Message] opcodes and types, and a handler
 * list per message type, keeping only handlers whose [MessageHandler] app type passes Is against
 * the given one. Deserialize turns an incoming opcode and body into a message object through the
 * protobuf packer, GetOpcode serves the sending side, and Handle passes a message to each handler
 * registered for its exact runtime type.
 */
using System.Reflection;

namespace ETModel
{
	/// <summary>
	/// Marks a message handler and the app types that run it.
	/// </summary>
	public class MessageHandlerAttribute : BaseAttribute
	{
		public AppType Type { get; }

		public MessageHandlerAttribute(AppType type)
		{
			Type = type;
		}
	}

	public interface IMHandler
	{
		Type GetMessageType();

		void Handle(Session session, object message);
	}

	public abstract class AMHandler<T> : IMHandler where T : class
	{
		public Type GetMessageType() => typeof(T);

		public void Handle(Session session, object message)
		{
			// Run's task goes to Coroutine instead of being awaited, so Handle returns without
			// waiting for the handler to finish.
			this.Run(session, (T)message).Coroutine();
		}

		protected abstract ETTask Run(Session session, T message);
	}

	/// <summary>
	/// Opcodes of the [Message] classes and the [MessageHandler] handlers for the running app type.
	/// </summary>
	public class MessageDispatcher
	{
		private readonly Dictionary<ushort, Type> types = new Dictionary<ushort, Type>();
		private readonly Dictionary<Type, ushort> opcodes = new Dictionary<Type, ushort>();
		private readonly Dictionary<Type, List<IMHandler>> handlers = new Dictionary<Type, List<IMHandler>>();

		public IMessagePacker Packer { get; } = new ProtobufPacker();

		public MessageDispatcher(AppType appType)
		{
			foreach (Type type in Game.EventSystem.GetTypes(typeof(MessageAttribute)))
			{
				ushort opcode = type.GetCustomAttribute<MessageAttribute>().Opcode;
				// Dictionary.Add throws on a repeated key, so two message classes sharing an
				// opcode stop the constructor.
				types.Add(opcode, type);
				opcodes.Add(type, opcode);
			}
			foreach (Type type in Game.EventSystem.GetTypes(typeof(MessageHandlerAttribute)))
			{
				if (!type.GetCustomAttribute<MessageHandlerAttribute>().Type.Is(appType))
				{
					continue;
				}
				var handler = (IMHandler)Activator.CreateInstance(type);
				if (!handlers.TryGetValue(handler.GetMessageType(), out var list))
				{
					// Handler lists grow in discovery order, and several handlers of one message
					// type all run.
					handlers[handler.GetMessageType()] = list = new List<IMHandler>();
				}
				list.Add(handler);
			}
		}

		public ushort GetOpcode(Type type) => opcodes[type];

		public object Deserialize(ushort opcode, byte[] body)
		{
			if (!types.TryGetValue(opcode, out Type type))
			{
				throw new InvalidDataException($"unknown opcode {opcode}");
			}
			return Packer.DeserializeFrom(type, body, 0, body.Length);
		}

		public void Handle(Session session, object message)
		{
			if (!handlers.TryGetValue(message.GetType(), out var list))
			{
				// A message type with no handler is logged and dropped, not thrown.
				Log.Error($"no handler for {message.GetType().Name}");
				return;
			}
			foreach (IMHandler handler in list)
			{
				handler.Handle(session, message);
			}
		}
	}
}
