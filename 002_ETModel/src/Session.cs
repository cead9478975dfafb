using System.Buffers.Binary;

namespace ETModel
{
	/// <summary>
	/// A connection as the game sees it: sends messages, matches replies to calls and hands other
	/// messages to its network's dispatcher. A message too big for one frame goes as fragments.
	/// </summary>
	public class Session : Entity
	{
		private static int rpcId;
		private static long packetId;

		private readonly Dictionary<int, ETTask<InnerResponse>> calls = new Dictionary<int, ETTask<InnerResponse>>();

		public AChannel Channel { get; private set; }

		public NetworkComponent Network => (NetworkComponent)this.Parent;

		public string RemoteAddress => this.Channel.RemoteAddress;

		public void Awake(AChannel channel)
		{
			this.Channel = channel;
			channel.OnRead = this.OnRead;
			channel.OnError = e =>
			{
				Log.Debug("session {0} closed: {1}", channel.RemoteAddress, e.Message);
				this.Network?.Remove(this.InstanceId);
			};
		}

		public void OnRead(ushort opcode, byte[] body)
		{
			try
			{
				object message = this.Network.Dispatcher.Deserialize(opcode, body);
				if (message is InnerResponse response)
				{
					if (this.calls.Remove(response.RpcId, out var call))
					{
						call.SetResult(response);
					}
					return;
				}
				this.Network.Dispatcher.Handle(this, message);
			}
			catch (Exception e)
			{
				Log.Error($"session {this.RemoteAddress} message {opcode} error: {e}");
			}
		}

		public void Send(object message)
		{
			MessageDispatcher dispatcher = this.Network.Dispatcher;
			ushort opcode = dispatcher.GetOpcode(message.GetType());
			byte[] body = dispatcher.Packer.SerializeTo(message);
			if (body.Length + 2 <= AChannel.MaxFrameSize)
			{
				this.Channel.Send(opcode, body);
				return;
			}

			// The whole frame (opcode and body) is cut into fragments that the other side joins.
			byte[] whole = new byte[body.Length + 2];
			BinaryPrimitives.WriteUInt16LittleEndian(whole, opcode);
			body.CopyTo(whole, 2);
			int size = AChannel.MaxFrameSize - 64;
			int count = (whole.Length + size - 1) / size;
			long id = Interlocked.Increment(ref packetId);
			ushort fragmentOpcode = dispatcher.GetOpcode(typeof(RPC_MultiPacketBody));
			for (int i = 0; i < count; i++)
			{
				int length = Math.Min(size, whole.Length - i * size);
				byte[] data = new byte[16 + length];
				BinaryPrimitives.WriteInt64LittleEndian(data, id);
				BinaryPrimitives.WriteInt32LittleEndian(data.AsSpan(8), i);
				BinaryPrimitives.WriteInt32LittleEndian(data.AsSpan(12), count);
				Array.Copy(whole, i * size, data, 16, length);
				this.Channel.Send(fragmentOpcode, dispatcher.Packer.SerializeTo(new RPC_MultiPacketBody { Data = data }));
			}
		}

		/// <summary>
		/// Sends the request and waits for the reply with the same RpcId: its DData, or an
		/// RpcException when the reply carries an error.
		/// </summary>
		public async ETTask<DData> Call(IRequest request)
		{
			if (this.IsDisposed)
			{
				throw this.Closed();
			}
			request.RpcId = Interlocked.Increment(ref rpcId);
			var call = new ETTask<InnerResponse>();
			this.calls.Add(request.RpcId, call);
			try
			{
				this.Send(request);
			}
			catch (Exception)
			{
				this.calls.Remove(request.RpcId);
				throw;
			}
			InnerResponse response = await call;
			if (response.Error != 0)
			{
				throw new RpcException(response.Error, response.Message);
			}
			return response.Data is { Length: > 0 } data ? DData.FromBytes(data) : null;
		}

		/// <summary>
		/// Runs handle and answers the request with its DData, or with the error it threw; RpcId 0
		/// is a one-way notice and gets no answer.
		/// </summary>
		public async ETTask Reply(int rpcId, Func<ETTask<DData>> handle)
		{
			var response = new InnerResponse { RpcId = rpcId };
			try
			{
				response.Data = (await handle())?.ToBytes();
			}
			catch (RpcException e)
			{
				response.Error = e.Error;
				response.Message = e.Text;
			}
			catch (Exception e)
			{
				Log.Error($"request {rpcId} from {this.RemoteAddress} failed: {e}");
				response.Error = InnerCommand.ERR_Exception;
				response.Message = e.Message;
			}
			if (rpcId != 0 && !this.IsDisposed)
			{
				this.Send(response);
			}
		}

		private RpcException Closed() => new RpcException(InnerCommand.ERR_SessionDisposed, $"session {this.RemoteAddress} closed");

		protected override void OnDisposed()
		{
			this.Channel?.Dispose();
			foreach (var call in this.calls.Values.ToArray())
			{
				call.SetException(this.Closed());
			}
			this.calls.Clear();
			base.OnDisposed();
		}
	}
}
