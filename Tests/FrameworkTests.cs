/*
 * Checks three framework services through the shared ProgramFixture. One test shows that awaiting
 * a BCL Task inside fixture.Run resumes on the thread that OneThreadSynchronizationContext
 * records. Another shows that the HTTP listener answers an unserved path with 404. A third shows
 * that a ChainTimer calls its handler for each node as the game clock offset is moved forward.
 */
using System.Net;
using ETModel;
using Xunit;

namespace Tests
{
	[Collection("Program")]
	public class FrameworkTests
	{
		private readonly ProgramFixture fixture;

		public FrameworkTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		[Fact]
		public async Task AwaitedBclTaskContinuesOnTheGameThread()
		{
			bool onGameThread = await this.fixture.Run(async () =>
			{
				await Task.Delay(10);
				// Task.Delay finishes on a timer thread, so this comparison is true only if the
				// continuation was posted back to the context's thread.
				return Environment.CurrentManagedThreadId == OneThreadSynchronizationContext.Instance.ThreadId;
			});
			Assert.True(onGameThread);
		}

		[Fact]
		public async Task HttpComponentListensOnHttpUrls()
		{
			using var client = new HttpClient();
			// Expecting NotFound, rather than a connection error, shows that a listener is bound
			// to HttpUrl even though no handler serves this path.
			HttpResponseMessage response = await client.GetAsync(this.fixture.HttpUrl + "nothing/here");
			Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
		}

		[Fact]
		public async Task ChainTimerFiresItsNodesInOrderAsTheClockMoves()
		{
			var states = new List<int>();
			await this.fixture.Run(async () =>
			{
				// The clock starts 10 past start. After +90 it reads start + 100, which lies
				// between the 70 and 130 node values, so only state 1 should have fired; after +60
				// more it reads start + 160.
				long start = DateMgr.Game.Now - 10;
				ChainTimer timer = ChainTimer.Create("test").SetTime(start).SetInterval(1, TimeUnitType.Day)
						.ConfigSkipNode(true).AddNode(70, 1).AddNode(130, 2)
						.SetHandler(t => states.Add(t.State));
				timer.Start();
				try
				{
					DateMgr.Game.Offset += 90;
					TimerComponent.Update();
					Assert.Equal(new List<int> { 1 }, states);
					DateMgr.Game.Offset += 60;
					TimerComponent.Update();
				}
				finally
				{
					// Undoes the total shift of 90 + 60, so later tests in the collection see the
					// real clock. Disposing the timer stops further node calls.
					DateMgr.Game.Offset -= 150;
					timer.Dispose();
				}
			});
			Assert.Equal(new List<int> { 1, 2 }, states);
		}
	}
}
