/*
 * Exercises PushNotificationComponent on the game thread: direct pushes to a list of roles and to
 * one role, the due-time hashes drained by the "Hourly" event, and the daily timer that fires only
 * on its weekdays. GooglePush.Sent records each message, so tests find what was sent by token.
 * Roles gives every test four new guids, tokens for the first three and the second logged in, so
 * there is an online role, offline roles with tokens and one without; Clean undoes this in
 * finally. The last test checks that rank boards fill from Redis on creation and again on Load.
 */
using ETHotfix;
using ETModel;
using StackExchange.Redis;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Push notices through the component's services, the "Hourly" event and the daily timer, with
	/// the Google push stand-in recording what was sent; the rank boards' Awake/Load.
	/// </summary>
	[Collection("Program")]
	public class PushNotificationTests
	{
		private static readonly IDatabase db = ConnectionMultiplexer.Connect("127.0.0.1:6379").GetDatabase();

		private readonly ProgramFixture fixture;

		public PushNotificationTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		private static string NewGuid() => "pn" + Random.Shared.Next(1000000, int.MaxValue);

		private static PushNotificationComponent Push => PushNotificationComponent.Instance;

		/// <summary>
		/// The latest recorded message that lists the token, or null when none does.
		/// </summary>
		private static GooglePush.Message SentTo(string token) => GooglePush.Sent.LastOrDefault(m => m.Tokens.Contains(token));

		/// <summary>
		/// Polls up to 250 times at 20 ms, about five seconds, for work that finishes
		/// asynchronously, then asserts once more so a timeout fails the test.
		/// </summary>
		private static async ETTask Until(Func<bool> done)
		{
			for (int i = 0; i < 250 && !done(); i++)
			{
				await Task.Delay(20);
			}
			Assert.True(done());
		}

		private static void Close(Session session) => Game.Scene.GetComponent<NetworkComponent>().Remove(session.InstanceId);

		// Roles a..d with tokens "t" + guid (d has none); b is online.
		private async ETTask<(string[] guids, Session online)> Roles()
		{
			string[] guids = { NewGuid(), NewGuid(), NewGuid(), NewGuid() };
			for (int i = 0; i < 3; i++)
			{
				Push.SetToken(guids[i], "t" + guids[i]);
			}
			return (guids, await this.fixture.Login(guids[1]));
		}

		private static void Clean(string[] guids, Session online, string pushHash = null)
		{
			Close(online);
			// The same guid fields are removed from the token hash and, when given, from the push
			// hash, so no stale entry reaches another test.
			RedisValue[] fields = guids.Select(g => (RedisValue)g).ToArray();
			db.HashDelete(PushNotificationSystem.RolePushToken, fields);
			if (pushHash != null)
			{
				db.HashDelete(pushHash, fields);
			}
			foreach (string guid in guids)
			{
				ProgramFixture.DeleteKeys($"{guid}:*");
			}
		}

		[Fact]
		public async Task PushToRolesSendsToOfflineRolesThatTakeTheType()
		{
			await this.fixture.Run(async () =>
			{
				Assert.IsType<NonePushNotification>(Push.PN);
				Assert.NotNull(Push.Timer);
				var (g, online) = await this.Roles();
				try
				{
					// c opted out of type 2 (bit 2); a opted out of type 1 only.
					db.HashSet($"{g[0]}:profile", "pns", "2");
					db.HashSet($"{g[2]}:profile", "pns", "4");
					await Push.PushToRolesAsync(2, g);
					GooglePush.Message sent = SentTo("t" + g[0]);
					// Only a remains: b is online, d has no token and c opted out, so the message
					// carries a single token.
					Assert.Equal(new[] { "t" + g[0] }, sent.Tokens);
					Assert.Equal(("Daily gift", "Today's gift is waiting for you."), (sent.Title, sent.Content));

					int count = GooglePush.Sent.Count;
					await Push.PushToRolesAsync(99, g);
					Assert.Equal(count, GooglePush.Sent.Count);

					ETModel.Role role = PlayerComponent.Instance.Get(RadixHelper.UID(g[1])).Role;
					// PushToRole reads the role's FirebaseToken, so the online role b can get a
					// direct push even though PushToRolesAsync left it out.
					role.SerProfile.FirebaseToken = "f" + g[1];
					Push.PushToRole(role, "hi", "there");
					Assert.Equal("hi", SentTo("f" + g[1]).Title);
				}
				finally
				{
					Clean(g, online);
				}
			});
		}

		[Fact]
		public async Task HourlyEventPushesDueOfflineRolesAndClearsThem()
		{
			string hash = RedisConst.PUSH_KEY("push_noti", 1);
			await this.fixture.Run(async () =>
			{
				var (g, online) = await this.Roles();
				try
				{
					long now = DateMgr.Game.Now;
					// a due, b online and due, c not yet due, d due without a token.
					foreach (var (guid, due) in new[] { (g[0], now - 10), (g[1], now - 10), (g[2], now + 3600), (g[3], now - 10) })
					{
						db.HashSet(hash, guid, due.ToString());
					}
					// The event's Redis work completes later, so the test polls until a's entry is
					// cleared before reading what was sent.
					Game.EventSystem.Run("Hourly", now, DateMgr.Game.GetDate(now).Hour);
					await Until(() => !db.HashExists(hash, g[0]));

					GooglePush.Message sent = SentTo("t" + g[0]);
					Assert.Equal("Energy full", sent.Title);
					Assert.DoesNotContain("t" + g[1], sent.Tokens);
					Assert.DoesNotContain("t" + g[2], sent.Tokens);
					Assert.DoesNotContain(sent.Tokens, t => t == null);
					// b stays because it is online and c because it is not yet due; d is cleared
					// even though it had no token to push to.
					Assert.Equal(new[] { true, true, false }, new[] { g[1], g[2], g[3] }.Select(k => db.HashExists(hash, k)));
				}
				finally
				{
					Clean(g, online, hash);
				}
			});
		}

		[Fact]
		public async Task DailyTimerPushesOnItsWeekdaysToOfflineRoles()
		{
			string hash = RedisConst.PUSH_KEY("push_noti", 3);
			await this.fixture.Run(async () =>
			{
				var (g, online) = await this.Roles();
				try
				{
					db.HashSet(hash, g[0], "0");
					db.HashSet(hash, g[1], "0");
					// A Friday, then the Saturday after it, both past, so no later check sees a clock
					// that ran ahead; type 3 goes at 10:00 on weekends.
					long friday = DateMgr.Game.GetDayStartTime(DateMgr.Game.Now - 2 * 86400);
					while (DateMgr.Game.GetDate(friday).DayOfWeek != DayOfWeek.Friday)
					{
						// Stepping back half a day and snapping to the day start moves exactly one
						// day back, so the loop stops on the latest Friday no later than the day
						// two days ago.
						friday = DateMgr.Game.GetDayStartTime(friday - 43200);
					}
					long saturday = DateMgr.Game.GetDayStartTime(friday + 86400 + 7200);
					foreach (long day in new[] { friday, saturday })
					{
						// The timer is rebuilt (Load) just before 10:00, then the clock passes it.
						DateMgr.Game.Offset += day + 36000 - 10 - DateMgr.Game.Now;
						Game.EventSystem.Load();
						DateMgr.Game.Offset += 20;
						TimerComponent.Update();
					}
					await Until(() => SentTo("t" + g[0]) != null);
					// A Friday push would have been sent before this read returns.
					await Redis.USER.GetHashAsync(hash, g[0]);
					Assert.Single(GooglePush.Sent, m => m.Tokens.Contains("t" + g[0]));
					GooglePush.Message sent = SentTo("t" + g[0]);
					Assert.Equal("Weekend boss", sent.Title);
					Assert.DoesNotContain("t" + g[1], sent.Tokens);
				}
				finally
				{
					// Clearing the offset and reloading rebuilds the timer on the real clock for
					// the tests that follow.
					DateMgr.Game.Offset = 0;
					Game.EventSystem.Load();
					Clean(g, online, hash);
				}
			});
		}

		[Fact]
		public async Task RankBoardsLoadOnAwakeAndReloadOnLoad()
		{
			string key = "rank:30", a = NewGuid(), b = NewGuid();
			await this.fixture.Run(async () =>
			{
				RankComponent rank = null;
				try
				{
					db.SortedSetAdd(key, a, 2000000000);
					// Creating a fresh component runs its Awake, which fills the boards from Redis
					// asynchronously; it is disposed in finally.
					rank = ComponentFactory.Create<RankComponent>();
					await Until(() => rank.Boards.TryGetValue(30, out var top) && top.Any(m => m.Guid == a));

					await Api.Rank.TryInsertAsync(30, b, 2000000001);
					RankComponent started = Game.Scene.GetComponent<RankComponent>();
					// Load makes the scene's started component read the boards again, picking up
					// b, which was inserted after it first loaded.
					Game.EventSystem.Load();
					await Until(() => started.Boards[30].Any(m => m.Guid == b));
					RankMember ma = started.Boards[30].First(m => m.Guid == a), mb = started.Boards[30].First(m => m.Guid == b);
					Assert.Equal(2000000000, ma.Score);
					Assert.Equal(ma.Rank - 1, mb.Rank);
				}
				finally
				{
					rank?.Dispose();
					db.SortedSetRemove(key, new RedisValue[] { a, b });
				}
			});
		}
	}
}
