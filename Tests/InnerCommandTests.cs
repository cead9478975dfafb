/*
 * Drives the inner command path end to end against the shared running program, posting each test's
 * work to the game thread through the fixture's Run. Notify sends a request without waiting, while
 * InnerCommand.Send awaits the reply as DData or raises an RpcException carrying the error code.
 * One test skips the session layer and writes a raw length prefix to check the listener's frame
 * limit.
 */
using System.Net.Sockets;
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The inner commands through the started program's real listener and dispatcher.
	/// </summary>
	[Collection("Program")]
	public class InnerCommandTests
	{
		private readonly ProgramFixture fixture;

		public InnerCommandTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Looks up the address's session and sends without awaiting a reply; it is only called
		/// here from inside fixture.Run, so it runs on the game thread.
		/// </summary>
		private static void Notify(string address, ushort msgId, DData args)
		{
			Session session = Game.Scene.GetComponent<NetworkComponent>().Get(address);
			session.Send(new InnerRequest { MsgID = msgId, Data = args.ToBytes() });
		}

		[Fact]
		public async Task QueryStateAnswersWithTheReadyNoticesSentBefore()
		{
			DData state = await this.fixture.Run(async () =>
			{
				Notify(this.fixture.InnerAddress, 1003, new DData("id", 11));
				Notify(this.fixture.InnerAddress, 1004, new DData("id", 12));
				Notify(this.fixture.InnerAddress, 4009, new DData("id", 13));
				return await InnerCommand.Send(this.fixture.InnerAddress, 1002, new DData());
			});

			DData ready = state.QueryData("ready");
			Assert.Equal(11, ready.QueryData("admin").QueryInt("id"));
			Assert.Equal(12, ready.QueryData("manager").QueryInt("id"));
			Assert.Equal(13, ready.QueryData("login").QueryInt("id"));
			// Only the login notice is expected to gain an "at" time above zero, though the notice
			// itself carried just an id.
			Assert.True(ready.QueryData("login").QueryLong("at") > 0);
			Assert.Equal(App.AppId, state.QueryInt("appId"));
		}

		[Fact]
		public async Task UnknownMsgIdGetsAnErrorReply()
		{
			var e = await Assert.ThrowsAsync<RpcException>(() => this.fixture.Run(() => InnerCommand.Send(this.fixture.InnerAddress, 999, new DData())));
			Assert.Equal(InnerCommand.ERR_UnknownMsgID, e.Error);
			Assert.Equal("Error: 1 Message: unknown MsgID 999", e.Message);
		}

		[Fact]
		public async Task OversizedFrameSentAtOnceClosesTheConnection()
		{
			using var client = new System.Net.Sockets.TcpClient();
			await client.ConnectAsync(System.Net.IPEndPoint.Parse(this.fixture.InnerAddress));
			NetworkStream stream = client.GetStream();
			// Only a length prefix one past MaxFrameSize is written, with no body, so the server
			// has to close the connection on the header alone.
			await stream.WriteAsync(BitConverter.GetBytes(AChannel.MaxFrameSize + 1));
			var read = stream.ReadAsync(new byte[1]).AsTask();
			// A zero-byte read means the server closed the socket; the five-second limit turns a
			// connection left open into a failure instead of a hang.
			Assert.Equal(0, await read.WaitAsync(TimeSpan.FromSeconds(5)));
		}

		[Fact]
		public async Task CallOnAClosedSessionFailsAsClosed()
		{
			var e = await Assert.ThrowsAsync<RpcException>(() => this.fixture.Run(async () =>
			{
				Session session = Game.Scene.GetComponent<NetworkComponent>().Create(this.fixture.InnerAddress);
				await session.Call(new InnerRequest { MsgID = 1002, Data = new DData().ToBytes() });
				// The first call succeeded, so the failure that follows comes from removing the
				// session.
				session.Network.Remove(session.InstanceId);
				return await session.Call(new InnerRequest { MsgID = 1002, Data = new DData().ToBytes() });
			}));
			Assert.Equal(InnerCommand.ERR_SessionDisposed, e.Error);
		}

		[Fact]
		public async Task RequestTooBigForOneFrameIsJoinedAndAnswered()
		{
			// The serialized request is longer than the string itself, so it needs more than three
			// frames and has to be joined.
			string blob = new string('x', AChannel.MaxFrameSize * 3);
			DData state = await this.fixture.Run(async () =>
			{
				DData reply = await InnerCommand.Send(this.fixture.InnerAddress, 1003, new DData("blob", blob));
				Assert.Equal(0, reply.Count);
				return await InnerCommand.Send(this.fixture.InnerAddress, 1002, new DData());
			});

			Assert.Equal(blob, state.QueryData("ready").QueryData("admin").QueryString("blob"));
		}
	}
}
