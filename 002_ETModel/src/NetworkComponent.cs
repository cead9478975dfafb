/*
 * Owns one TCP listener and every session it accepts or dials: each connection becomes a TChannel
 * wrapped in a Session, kept by InstanceId until Remove disposes it, and sessions opened through
 * Get are also kept by address for reuse. Awake must run first, since it builds the dispatcher,
 * the fragment joiner and the listener. MultiPacketHandler joins RPC_MultiPacketBody fragments per
 * session and packet id, then hands the opcode and body to Session.OnRead.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace ETModel
{
	[ObjectSystem]
	public class NetworkComponentAwakeSystem : AwakeSystem<NetworkComponent, string>
	{
		public override void Awake(NetworkComponent self, string address)
		{
			self.Awake(address);
		}
	}

	/// <summary>
	/// Listens on one address, holds the sessions it accepted or opened, and joins fragmented
	/// frames.
	/// </summary>
	public class NetworkComponent : Entity
	{
		private readonly Dictionary<long, Session> sessions = new Dictionary<long, Session>();
		private readonly Dictionary<string, Session> addressSessions = new Dictionary<string, Session>();
		private TcpListener listener;

		public MessageDispatcher Dispatcher { get; private set; }

		public MultiPacketHandler MultiPacketHandler { get; private set; }

		public IPEndPoint ListenEndPoint => (IPEndPoint)this.listener?.LocalEndpoint;

		public void Awake(string address)
		{
			this.Dispatcher = new MessageDispatcher(App.AppType);
			this.MultiPacketHandler = new MultiPacketHandler();
			this.listener = new TcpListener(IPEndPoint.Parse(address));
			this.listener.Start();
			this.Accept().Coroutine();
		}

		private async ETVoid Accept()
		{
			// The loop runs while InstanceId matches this captured value; an accept failure after
			// it changes returns quietly, and any other accept failure is not caught.
			long instanceId = this.InstanceId;
			while (this.InstanceId == instanceId)
			{
				TcpClient client;
				try
				{
					client = await this.listener.AcceptTcpClientAsync();
				}
				catch (Exception) when (this.InstanceId != instanceId)
				{
					return;
				}
				client.NoDelay = true;
				this.Add(new TChannel(client));
			}
		}

		private Session Add(AChannel channel)
		{
			Session session = ComponentFactory.Create<Session, AChannel>(channel, this);
			this.sessions.Add(session.InstanceId, session);
			channel.Start();
			return session;
		}

		/// <summary>
		/// The session to "ip:port", opened on first use and kept.
		/// </summary>
		public Session Get(string address)
		{
			if (this.addressSessions.TryGetValue(address, out Session session))
			{
				return session;
			}
			session = this.Create(address);
			this.addressSessions.Add(address, session);
			return session;
		}

		/// <summary>
		/// A new session to "ip:port".
		/// </summary>
		public Session Create(string address) => this.Add(new TChannel(address));

		public void Remove(long instanceId)
		{
			if (!this.sessions.Remove(instanceId, out Session session))
			{
				return;
			}
			// Matches are copied with ToList first, because removing from a dictionary while
			// enumerating it throws.
			foreach (var kv in this.addressSessions.Where(kv => kv.Value == session).ToList())
			{
				this.addressSessions.Remove(kv.Key);
			}
			session.Dispose();
		}

		protected override void OnDisposed()
		{
			this.listener?.Stop();
			// Keys are copied to an array because Remove changes sessions during the loop.
			foreach (long id in this.sessions.Keys.ToArray())
			{
				this.Remove(id);
			}
			base.OnDisposed();
		}
	}

	/// <summary>
	/// Joins RPC_MultiPacketBody fragments and hands the whole frame to the session as if it came
	/// in one piece.
	/// </summary>
	public class MultiPacketHandler
	{
		private readonly Dictionary<(long, long), byte[][]> packets = new Dictionary<(long, long), byte[][]>();

		public void Append(Session session, byte[] data)
		{
			// Header, little-endian: bytes 0-7 packet id, 8-11 fragment index, 12-15 fragment
			// count; the fragment's bytes start at 16.
			long id = BinaryPrimitives.ReadInt64LittleEndian(data);
			int index = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(8));
			int count = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(12));
			// Keying by session as well keeps equal packet ids from different sessions apart.
			var key = (session.InstanceId, id);
			if (!this.packets.TryGetValue(key, out byte[][] parts))
			{
				// The array is sized by the count in whichever fragment arrives first; for
				// example, count 3 arriving as indexes 2, 0, 1 completes on the third.
				this.packets[key] = parts = new byte[count][];
			}
			parts[index] = data[16..];
			if (parts.Any(p => p == null))
			{
				return;
			}
			this.packets.Remove(key);
			byte[] whole = parts.SelectMany(p => p).ToArray();
			// The joined frame begins with a two-byte little-endian opcode, for example bytes 0B
			// 00 give 11; the rest is the body.
			session.OnRead(BinaryPrimitives.ReadUInt16LittleEndian(whole), whole[2..]);
		}
	}
}
