using ProtoBuf;

namespace ETModel
{
	/// <summary>
	/// The opcode a message class is framed with.
	/// </summary>
	public class MessageAttribute : BaseAttribute
	{
		public ushort Opcode { get; }

		public MessageAttribute(ushort opcode)
		{
			Opcode = opcode;
		}
	}

	/// <summary>
	/// A message that asks for a reply: Session.Call sets its RpcId and waits for the
	/// InnerResponse with the same RpcId.
	/// </summary>
	public interface IRequest
	{
		int RpcId { get; set; }
	}

	/// <summary>
	/// A command envelope: Data is the args DData as bytes. RpcId 0 asks for no reply.
	/// </summary>
	[Message(1)]
	[ProtoContract]
	public class InnerRequest : IRequest
	{
		[ProtoMember(1)]
		public int RpcId { get; set; }

		[ProtoMember(2)]
		public ushort MsgID;

		[ProtoMember(3)]
		public byte[] Data;
	}

	/// <summary>
	/// The reply to an InnerRequest: Error 0 and the result DData as bytes, or an error code and
	/// message.
	/// </summary>
	[Message(2)]
	[ProtoContract]
	public class InnerResponse
	{
		[ProtoMember(1)]
		public int RpcId;

		[ProtoMember(2)]
		public int Error;

		[ProtoMember(3)]
		public string Message;

		[ProtoMember(4)]
		public byte[] Data;
	}

	/// <summary>
	/// One fragment of a frame too big to send whole: Data starts with the packet id (long), the
	/// fragment index and the fragment count (ints), then the fragment's bytes.
	/// </summary>
	[Message(3)]
	[ProtoContract]
	public class RPC_MultiPacketBody
	{
		[ProtoMember(1)]
		public byte[] Data;
	}

	/// <summary>
	/// A game client's first frame: the role it plays. Answered by an InnerResponse.
	/// </summary>
	[Message(10)]
	[ProtoContract]
	public class C2G_Login : IRequest
	{
		[ProtoMember(1)]
		public int RpcId { get; set; }

		[ProtoMember(2)]
		public string Guid;
	}

	/// <summary>
	/// A game client's command: the RoleCommand with GetMsgID() == MsgID gets Data as its args;
	/// the InnerResponse carries the DData it returns.
	/// </summary>
	[Message(11)]
	[ProtoContract]
	public class C2G_Command : IRequest
	{
		[ProtoMember(1)]
		public int RpcId { get; set; }

		[ProtoMember(2)]
		public ushort MsgID;

		[ProtoMember(3)]
		public byte[] Data;
	}

	/// <summary>
	/// Pushed by the server to a game client.
	/// </summary>
	[Message(12)]
	[ProtoContract]
	public class G2C_Push
	{
		[ProtoMember(1)]
		public int Type;

		[ProtoMember(2)]
		public byte[] Data;
	}
}
