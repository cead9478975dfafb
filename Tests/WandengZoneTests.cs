/*
 * Drives the activity's inner commands through InnerCommand.Send and checks the reason, flag or
 * value in each reply. Most tests run inside the shared Run helper from WandengTests, which hands
 * them a context with the period start, the day start, role guids and a legion. Args fills every
 * request with the activity id, that start, an end seven days later and the day unless the caller
 * set one. Each test sends refused cases first, then accepted ones, then repeats that must come
 * back marked duplicate. Some tests also move the game clock, store data straight into Redis or
 * register deliveries to reach a state.
 */
using ETHotfix;
using ETModel;
using Xunit;
using static Tests.WandengTests;

namespace Tests
{
	/// <summary>
	/// The inner commands of 万灯演武 sent to the program's inner address: the center's
	/// (17405-17412), the legion home server's (17413, 17414) and the game server's (17402, 17403).
	/// </summary>
	[Collection("Program")]
	public class WandengZoneTests
	{
		/// <summary>
		/// The activity id every request carries; TheTablesAreCheckedForTheActivity checks that the
		/// settings tables accept it.
		/// </summary>
		private const int Activity = 2630;

		private readonly ProgramFixture fixture;

		public WandengZoneTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Sends one inner command to the fixture's inner address and awaits the reply data.
		/// </summary>
		private ETTask<DData> Send(ushort msgId, DData args) => InnerCommand.Send(this.fixture.InnerAddress, msgId, args);

		/// <summary>
		/// Builds request data from the extra key/value pairs and then sets id, start and end over
		/// them, so a caller cannot change those three. Day is set only when absent, which lets a
		/// test send a wrong day. Example: with start S the end is S + 7 * 86400 = S + 604800.
		/// </summary>
		private static DData Args(Ctx ctx, params object[] more)
		{
			DData args = new DData(more);
			args.SetInt("id", Activity);
			args.SetLong("start", ctx.Start);
			args.SetLong("end", ctx.Start + 7 * 86400);
			if (!args.ContainsKey("day"))
			{
				args.SetLong("day", ctx.Day);
			}
			return args;
		}

		/// <summary>
		/// Null for an accepted reply, else its reason, so an Assert.Equal against a reason fails
		/// when the command was accepted.
		/// </summary>
		private static string Reason(DData reply) => reply.QueryBoolean("accepted") ? null : reply.QueryString("reason");

		[Fact]
		public Task TheCenterAnswersOnlyForThePeriodAndItsDays() => Run(this.fixture, 0, 0, async ctx =>
		{
			// Each center command from 17405 to 17412 refuses an unknown activity id; these
			// requests carry no end or day.
			for (ushort msgId = 17405; msgId <= 17412; msgId++)
			{
				Assert.Equal("activity_unavailable", Reason(await Send(msgId, new DData("id", 9999, "start", ctx.Start))));
			}
			// The day-bound commands refuse a day one second past the day start and a day equal to
			// the period end, which lies outside the seven days.
			foreach (ushort msgId in new ushort[] { 17405, 17408, 17409, 17410, 17411 })
			{
				Assert.Equal("invalid_day", Reason(await Send(msgId, Args(ctx, "day", ctx.Day + 1))));
				Assert.Equal("invalid_day", Reason(await Send(msgId, Args(ctx, "day", ctx.Start + 7 * 86400))));
			}
			// Start 0 is the running period.
			Assert.Equal(ctx.Day + 72000, (await Send(17412, new DData("id", Activity, "start", 0L, "through", ctx.Day + 72000))).QueryLong("through"));
		});

		[Fact]
		public Task ScoresRankUntilTheWeeksEndLocksThem() => Run(this.fixture, 2, 0, async ctx =>
		{
			// g[0] and g[1] are roles the zone knows; the stranger's guid is built with a
			// different high part.
			string[] g = ctx.Guids;
			// The first is of a server the zone does not know: its mail fails, the others' go out.
			string stranger = RadixHelper.Guid((99L << 47) | Random.Shared.NextInt64(1L << 32));
			// A guid's first score is new. A second one for g[0], even at another level, is
			// reported duplicate, so g[0] keeps level 2.
			Assert.False((await Send(17407, Args(ctx, "guid", stranger, "level", 3, "at", ctx.Day + 50))).QueryBoolean("duplicate"));
			Assert.False((await Send(17407, Args(ctx, "guid", g[0], "level", 2, "at", ctx.Day + 100))).QueryBoolean("duplicate"));
			Assert.True((await Send(17407, Args(ctx, "guid", g[0], "level", 1, "at", ctx.Day + 200))).QueryBoolean("duplicate"));
			// Level 0 and a time at the period end are both refused as invalid_score.
			Assert.Equal("invalid_score", Reason(await Send(17407, Args(ctx, "guid", g[1], "level", 0, "at", ctx.Day + 100))));
			Assert.Equal("invalid_score", Reason(await Send(17407, Args(ctx, "guid", g[1], "level", 3, "at", ctx.Start + 7 * 86400))));
			Assert.False((await Send(17407, Args(ctx, "guid", g[1], "level", 3, "at", ctx.Day + 300))).QueryBoolean("duplicate"));
			Assert.Equal("invalid_rank_kind", Reason(await Send(17406, Args(ctx, "kind", "dist"))));
			DData ranks = await Send(17406, Args(ctx, "kind", "player", "target", g[0]));
			// The stranger and g[1] both have level 3, and the stranger's earlier time (+50
			// against +300) puts it first; g[0] with level 2 comes last.
			Assert.Equal(new[] { stranger, g[1], g[0] }, ranks.QueryDataArray("entries").Select(e => e.QueryString("guid")));
			// self describes the target g[0]: third place with the score 2 from its first report.
			Assert.Equal((3, 2L), (ranks.QueryData("self").QueryInt("rank"), ranks.QueryData("self").QueryLong("score")));

			// Adds the gap to the clock offset so Now lands five seconds past the period end.
			DateMgr.Game.Offset += ctx.Start + 7 * 86400 + 5 - DateMgr.Game.Now;
			// Polls until two reward sends are recorded, one per known role.
			await Until(() => Zone.Module.GetValue(Activity, ctx.Start).GetRankState().QueryData("rewardSent")?.Count == 2);
			// Once the ranks are locked, a score with a time inside the period is refused too.
			Assert.Equal("rank_locked", Reason(await Send(17407, Args(ctx, "guid", g[0], "level", 3, "at", ctx.Day + 400))));
			Assert.True((await Send(17406, Args(ctx, "kind", "player"))).QueryBoolean("locked"));
			// g[0] holds exactly one mail, carrying that attachment.
			Assert.Equal(new[] { "1401x2" }, await Mails(g[0]));
		});

		[Fact]
		public Task MemberEventsOutOfOrderWaitAndHoldTheFence() => Run(this.fixture, 0, 0, async ctx =>
		{
			string guid = NewGuid(), a = NewGuid(), b = NewGuid();
			// A snapshot with no legion is invalid, and a member whose joinTime is after
			// snapshotAt is refused.
			Assert.Equal("invalid_snapshot", Reason(await Send(17409, Args(ctx, "snapshotAt", ctx.Day, "members", new DData()))));
			Assert.Equal("invalid_member", Reason(await Send(17409, Args(ctx, "legion", a, "snapshotAt", ctx.Day, "members", new DData(guid, new DData("joinTime", ctx.Day + 1))))));

			// Change builds one membership event with joinTime and at equal. The token is the new
			// legion plus ":1", so a leave event's token is ":1".
			DData Change(string eventId, string oldLegion, string newLegion, long at) => Args(ctx, "guid", guid, "eventId", eventId, "oldLegion", oldLegion, "newLegion", newLegion, "joinTime", at, "at", at, "token", newLegion + ":1");
			// version counts the events applied for this guid; joining a makes it 1.
			Assert.Equal(1L, (await Send(17410, Change("e1", "", a, ctx.Day + 100))).QueryLong("version"));
			// Leaving b before the move from a to b has arrived waits, and holds the fence.
			Assert.Equal("out_of_order_membership", Reason(await Send(17410, Change("e3", b, "", ctx.Day + 300))));
			// While e3 waits, the fence at 17412 refuses to advance.
			Assert.Equal("pending_member_events", Reason(await Send(17412, Args(ctx, "through", ctx.Day + 72000))));
			// e2 is applied as version 2, and the waiting e3 then follows as version 3, seen in
			// the role below.
			Assert.Equal(2L, (await Send(17410, Change("e2", a, b, ctx.Day + 200))).QueryLong("version"));
			// Nothing is pending now, so the fence advances and echoes through.
			Assert.Equal(ctx.Day + 72000, (await Send(17412, Args(ctx, "through", ctx.Day + 72000))).QueryLong("through"));
			// Sending e1 again after later events is reported duplicate, not out of order.
			Assert.True((await Send(17410, Change("e1", "", a, ctx.Day + 100))).QueryBoolean("duplicate"));
			DData role = (await Send(17405, Args(ctx, "guid", guid))).QueryData("role");
			// After e3 the role has left every legion, is forfeited and is at version 3.
			Assert.Equal((true, "", 3L), (role.QueryBoolean("forfeited"), role.QueryString("legion"), role.QueryLong("version")));
		});

		[Fact]
		public Task GuardWinsCountUpToTheDailyLimit() => Run(this.fixture, 0, 0, async ctx =>
		{
			string guid = NewGuid();
			// Win wraps a proof like the one a confirmation reply carries. Without contribution
			// the reason is no_legion; with it the reason is empty.
			DData Win(string battleId, long day, bool contribution) => Args(ctx, "proof", new DData("accepted", true, "id", Activity, "start", ctx.Start, "day", day,
				"guid", guid, "battleId", battleId, "legion", "l1", "token", "l1:1", "contributionAdded", contribution, "reason", contribution ? "" : "no_legion", "confirmedAt", ctx.Day + 3600));
			// A proof whose day is the next day is refused.
			Assert.Equal("wrong_confirmation_period", Reason(await Send(17411, Win("b0", ctx.Day + 86400, false))));
			// A proof claiming contribution is refused for a role whose membership the zone has
			// not received.
			Assert.Equal("membership_not_synced", Reason(await Send(17411, Win("b0", ctx.Day, true))));
			// Five distinct battles count wins 1 to 5 without contribution, and the sixth is
			// refused with daily_limit.
			for (int i = 1; i <= 5; i++)
			{
				DData win = await Send(17411, Win("b" + i, ctx.Day, false));
				Assert.Equal((i, false, "no_legion"), (win.QueryInt("wins"), win.QueryBoolean("contributionAdded"), win.QueryString("reason")));
			}
			Assert.Equal("daily_limit", Reason(await Send(17411, Win("b6", ctx.Day, false))));
			// Replaying b1 after the limit still returns duplicate, so a replay is recognised
			// ahead of the limit.
			Assert.True((await Send(17411, Win("b1", ctx.Day, false))).QueryBoolean("duplicate"));
		});

		[Fact]
		public Task TheLegionsHomeServerVouchesForItsMembers() => Run(this.fixture, 1, 1, async ctx =>
		{
			string guid = ctx.Guids[0];
			// A request with no guid is invalid, the legion wd1 is refused as wrong_legion_server,
			// and a guid outside the legion gets no_legion.
			Assert.Equal("invalid_confirmation", Reason(await Send(17413, Args(ctx, "legion", ctx.Legion))));
			Assert.Equal("wrong_legion_server", Reason(await Send(17413, Args(ctx, "legion", "wd1", "guid", guid))));
			Assert.Equal("no_legion", Reason(await Send(17413, Args(ctx, "legion", ctx.Legion, "guid", NewGuid()))));
			DData identity = await Send(17413, Args(ctx, "legion", ctx.Legion, "guid", guid));
			// The token is the legion guid followed by ":1".
			Assert.Equal(ctx.Legion + ":1", identity.QueryString("token"));

			// Confirm builds a confirmation of battle w1 with that token and a contribution of 20.
			DData Confirm(string who, int zone) => Args(ctx, "legion", ctx.Legion, "guid", who, "zoneId", zone, "battleId", "w1", "token", identity.QueryString("token"), "contribution", 20, "quitAt", 0L);
			// Zone 99 is refused and zone 1 is accepted.
			Assert.Equal("invalid_confirmation_zone", Reason(await Send(17414, Confirm(guid, 99))));
			DData proof = await Send(17414, Confirm(guid, 1));
			Assert.Equal(("", true, 20), (proof.QueryString("reason"), proof.QueryData("zoneResult").QueryBoolean("contributionAdded"), proof.QueryData("zoneResult").QueryInt("contribution")));
			Assert.True((await Send(17414, Confirm(guid, 1))).QueryBoolean("duplicate"));
			// The same battle id for another guid is refused as battle_conflict.
			Assert.Equal("battle_conflict", Reason(await Send(17414, Confirm(NewGuid(), 1))));
		});

		[Fact]
		public async Task AStoredLegionIsKeptOnItsHomeServerFromTheStart()
		{
			string legion = NewGuid(), guid = NewGuid();
			try
			{
				await this.fixture.Run(async () =>
				{
					try
					{
						long day = DateMgr.Game.GetDayStartTime();
						// Writes the membership straight into Redis, so after the restart the
						// legion exists only as stored data.
						await Redis.USER.SafeSetHashAsync($"legion:{legion}:members", guid, new DData("joinTime", day, "dist", App.DistId).ToRedis());
						await RestartLegions(legion);
						DData identity = await Send(17413, new DData("legion", legion, "guid", guid, "id", Activity, "start", day, "end", day + 86400, "day", day));
						// The token and the stored joinTime come back from the reloaded members.
						Assert.Equal((legion + ":1", day), (identity.QueryString("token"), identity.QueryLong("joinTime")));
					}
					finally
					{
						// Drops the legion from the in-memory table; the outer finally deletes its
						// Redis keys even when Run throws.
						LegionComponent.Instance.Legions.Remove(legion);
					}
				});
			}
			finally
			{
				ProgramFixture.DeleteKeys($"legion:{legion}:*");
			}
		}

		[Fact]
		public Task TheGameServerFencesItsDeliveriesAndWritesRankMailsOnce() => Run(this.fixture, 1, 0, async ctx =>
		{
			// 17402 advances the game server's delivery fence and echoes through.
			DData fence = Args(ctx, "through", ctx.Day + 72000);
			Assert.Equal(ctx.Day + 72000, (await Send(17402, fence)).QueryLong("through"));
			// Registers a pending member delivery timed before the fence point, after which the
			// same fence is refused.
			WandengComponent.Instance.Data.Delivery.Register($"member:{Activity}:{ctx.Start}:x", 17410, Args(ctx), ctx.Day + 10);
			Assert.Equal("pending_member_events", Reason(await Send(17402, fence)));

			string guid = ctx.Guids[0];
			// The key joins activity, start, kind and guid; the mail carries one attachment from
			// BonusInfo.Export.
			DData mail = new DData("key", $"{Activity}:{ctx.Start}:player:{guid}", "id", Activity, "start", ctx.Start, "kind", "player", "guid", guid,
				"mail", Mail.Personal.Create("t", "c").SetAttach(new[] { BonusInfo.Export(1401, 2) }, "r").Export());
			// Sending the same mail twice returns the same version and delivers a single mail.
			long version = (await Send(17403, mail)).QueryLong("version");
			Assert.Equal(version, (await Send(17403, mail)).QueryLong("version"));
			Assert.Equal(new[] { "1401x2" }, await Mails(guid));
			// With kind changed to legion while the key still says player, the mail is refused.
			mail.SetString("kind", "legion");
			Assert.Equal("invalid_rank_mail", Reason(await Send(17403, mail)));
		});

		[Fact]
		public void TheTablesAreCheckedForTheActivity()
		{
			// Validate returns for this activity and throws InvalidOperationException for activity
			// 1.
			WandengSettings.Validate(Activity);
			// Activity 1 has no rank reward rows.
			Assert.Throws<InvalidOperationException>(() => WandengSettings.Validate(1));
		}
	}
}
