using System.Net;
using System.Net.Sockets;
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Starts the program once, as Program.Main does, with every role on its own game thread; tests
	/// run their code on that thread through Run.
	/// </summary>
	public class ProgramFixture : IDisposable
	{
		private readonly Thread thread;
		private volatile bool stop;

		public string InnerAddress { get; private set; }

		public string OuterAddress { get; private set; }

		public string HttpUrl { get; } = $"http://127.0.0.1:{FreePort()}/";

		public ProgramFixture()
		{
			Exception error = null;
			using var started = new ManualResetEventSlim();
			this.thread = new Thread(() =>
			{
				try
				{
					App.Parse(new[] { "--AppType=AllServer", "--InnerAddress=127.0.0.1:0", "--OuterAddress=127.0.0.1:0", $"--HttpUrls={this.HttpUrl}" });
					Program.Start();
					this.InnerAddress = Game.Scene.GetComponent<NetworkComponent>().ListenEndPoint.ToString();
					this.OuterAddress = Game.Scene.GetComponent<NetworkOuterComponent>().ListenEndPoint.ToString();
				}
				catch (Exception e)
				{
					error = e;
				}
				started.Set();
				while (!this.stop)
				{
					Program.Update();
					Thread.Sleep(1);
				}
				Program.Stop();
			}) { IsBackground = true };
			this.thread.Start();
			started.Wait();
			if (error != null)
			{
				throw error;
			}
		}

		private static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Runs work on the game thread and waits for its result.
		/// </summary>
		public Task<T> Run<T>(Func<ETTask<T>> work)
		{
			var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			OneThreadSynchronizationContext.Instance.Post(() => Go(work, tcs).Coroutine());
			return tcs.Task.WaitAsync(TimeSpan.FromSeconds(20));
		}

		public Task Run(Func<ETTask> work) => this.Run(async () =>
		{
			await work();
			return true;
		});

		private static async ETVoid Go<T>(Func<ETTask<T>> work, TaskCompletionSource<T> tcs)
		{
			try
			{
				tcs.SetResult(await work());
			}
			catch (Exception e)
			{
				tcs.SetException(e);
			}
		}

		/// <summary>
		/// A new game client connection logged in as guid (on the game thread).
		/// </summary>
		public async ETTask<Session> Login(string guid)
		{
			Session session = Game.Scene.GetComponent<NetworkComponent>().Create(this.OuterAddress);
			await session.Call(new C2G_Login { Guid = guid });
			return session;
		}

		/// <summary>
		/// Runs a player command over the client connection and returns its reply.
		/// </summary>
		public static ETTask<DData> Command(Session session, ushort msgId, DData args)
		{
			return session.Call(new C2G_Command { MsgID = msgId, Data = args.ToBytes() });
		}

		/// <summary>
		/// Removes the Redis keys a test wrote.
		/// </summary>
		public static void DeleteKeys(string pattern)
		{
			using var redis = StackExchange.Redis.ConnectionMultiplexer.Connect("127.0.0.1:6379");
			foreach (var key in redis.GetServer("127.0.0.1:6379").Keys(pattern: pattern))
			{
				redis.GetDatabase().KeyDelete(key);
			}
		}

		public void Dispose()
		{
			this.stop = true;
			this.thread.Join();
		}
	}

	[CollectionDefinition("Program")]
	public class ProgramCollection : ICollectionFixture<ProgramFixture>
	{
	}
}
