/*
 * Frames messages over TCP for one connection. Start launches Run, which connects an outgoing
 * channel if needed and then reads length-prefixed frames in a loop, passing each opcode and body
 * to OnRead. Send queues whole frames, and Flush writes them once the channel is connected. Run,
 * Send, Flush and Dispose share the connected, sending and disposed flags, which keep writes in
 * order and keep errors unreported after Dispose.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace ETModel
{
	/// <summary>
	/// One connection. Frames are [int32 length][ushort opcode][body], length counting opcode and
	/// body; OnRead and OnError run on the game thread.
	/// </summary>
	public abstract class AChannel : IDisposable
	{
		/// <summary>
		/// Limits opcode plus body length both ways: Run rejects a larger incoming length, and Send
		/// throws before queueing a larger body.
		/// </summary>
		public const int MaxFrameSize = 64 * 1024;

		public string RemoteAddress { get; protected set; }

		public Action<ushort, byte[]> OnRead;

		public Action<Exception> OnError;

		public abstract void Start();

		public abstract void Send(ushort opcode, byte[] body);

		public abstract void Dispose();
	}

	public class TChannel : AChannel
	{
		private readonly TcpClient client;
		private readonly Queue<byte[]> sendQueue = new Queue<byte[]>();
		/// <summary>
		/// Set while Flush loops, so a second Flush returns at once and writes never overlap.
		/// </summary>
		private bool sending;
		private bool disposed;
		private bool connected;

		/// <summary>
		/// An accepted connection.
		/// </summary>
		public TChannel(TcpClient client)
		{
			this.client = client;
			this.connected = true;
			this.RemoteAddress = client.Client.RemoteEndPoint?.ToString();
		}

		/// <summary>
		/// An outgoing connection to "ip:port"; frames sent before it connects wait in the queue.
		/// </summary>
		public TChannel(string address)
		{
			this.client = new TcpClient { NoDelay = true };
			this.RemoteAddress = address;
		}

		public override void Start()
		{
			this.Run().Coroutine();
		}

		private async ETVoid Run()
		{
			try
			{
				if (!this.connected)
				{
					await this.client.ConnectAsync(IPEndPoint.Parse(this.RemoteAddress));
					this.connected = true;
					// Writes the frames Send queued before the connection opened, because Send
					// only flushes when connected.
					this.Flush().Coroutine();
				}
				NetworkStream stream = this.client.GetStream();
				byte[] head = new byte[4];
				while (!this.disposed)
				{
					await stream.ReadExactlyAsync(head);
					int length = BinaryPrimitives.ReadInt32LittleEndian(head);
					// The length includes the 2-byte opcode, so anything below 2 cannot hold one;
					// a length of 2 is an empty body.
					if (length < 2 || length > MaxFrameSize)
					{
						throw new InvalidDataException($"bad frame length {length} from {this.RemoteAddress}");
					}
					byte[] frame = new byte[length];
					await stream.ReadExactlyAsync(frame);
					ushort opcode = BinaryPrimitives.ReadUInt16LittleEndian(frame);
					// frame[2..] copies out the body that follows the opcode.
					this.OnRead?.Invoke(opcode, frame[2..]);
				}
			}
			catch (Exception e)
			{
				// Dispose closes the client, which fails the pending read; that error is not
				// reported.
				if (!this.disposed)
				{
					this.OnError?.Invoke(e);
				}
			}
		}

		public override void Send(ushort opcode, byte[] body)
		{
			if (this.disposed)
			{
				throw new ObjectDisposedException(nameof(TChannel));
			}
			if (body.Length + 2 > MaxFrameSize)
			{
				throw new ArgumentException($"frame too big: {body.Length + 2} bytes");
			}
			// For example, a 10-byte body gives a 16-byte frame: header 12, then opcode, then body
			// at offset 6.
			byte[] frame = new byte[body.Length + 6];
			BinaryPrimitives.WriteInt32LittleEndian(frame, body.Length + 2);
			BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(4), opcode);
			body.CopyTo(frame, 6);
			this.sendQueue.Enqueue(frame);
			if (this.connected)
			{
				this.Flush().Coroutine();
			}
		}

		/// <summary>
		/// Writes the queued frames in order, one write at a time.
		/// </summary>
		private async ETVoid Flush()
		{
			if (this.sending)
			{
				return;
			}
			this.sending = true;
			try
			{
				NetworkStream stream = this.client.GetStream();
				while (this.sendQueue.Count > 0 && !this.disposed)
				{
					await stream.WriteAsync(this.sendQueue.Dequeue());
				}
			}
			catch (Exception e)
			{
				if (!this.disposed)
				{
					this.OnError?.Invoke(e);
				}
			}
			finally
			{
				this.sending = false;
			}
		}

		public override void Dispose()
		{
			if (this.disposed)
			{
				return;
			}
			this.disposed = true;
			// Unsent frames are dropped, and Flush's loop stops on disposed.
			this.sendQueue.Clear();
			this.client.Dispose();
		}
	}
}
