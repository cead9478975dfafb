using ETModel;
using StackExchange.Redis;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Area figures and the zone daily boss through the started program and the real Redis.
	/// </summary>
	[Collection("Program")]
	public class AreaFigureTests
	{
		private readonly ProgramFixture fixture;

		public AreaFigureTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Issues InnerCommand.Send inside fixture.Run and exposes the reply DData as a plain
		/// awaited Task.
		/// </summary>
		private Task<DData> Send(ushort msgId, DData args) => this.fixture.Run(() => InnerCommand.Send(this.fixture.InnerAddress, msgId, args));

		[Fact]
		public async Task FiguresAreStoredLoadedQueriedAndRefreshed()
		{
			int id = Random.Shared.Next(100000, 900000);
			// The hash the figures of class 7 and this id are expected under. The test writes to
			// it directly to act as another server, and deletes it at the end.
			string key = $"figures:7:{id}";
			using var redis = ConnectionMultiplexer.Connect("127.0.0.1:6379");
			try
			{
				await this.Send(10002, new DData("cls", 7, "fun", "1", "id", id, "power", 100));
				// Right after 10002 stores 100, 10004 still reads 0 while 10001 reads the 100, so
				// the two reads see different state.
				Assert.Equal(0, (await this.Send(10004, new DData("cls", 7, "fun", "1", "id", id))).QueryLong("power"));
				Assert.Equal(100, (await this.Send(10001, new DData("cls", 7, "fun", "1", "id", id))).QueryLong("power"));
				// 10005 takes class, fun and id packed into one tag as class:fun:id; here it sets
				// fun 2 to 50.
				await this.Send(10005, new DData("tag", $"7:2:{id}", "power", 50));
				Assert.Equal(50, (await this.Send(10004, new DData("cls", 7, "fun", "2", "id", id))).QueryLong("power"));

				// Another server writes a newer figure: load keeps memory, refresh reads it.
				redis.GetDatabase().HashSet(key, "1", 300);
				Assert.Equal(100, (await this.Send(10001, new DData("cls", 7, "fun", "1", "id", id))).QueryLong("power"));
				Assert.Equal(300, (await this.Send(10027, new DData("id", id, "cls", 7))).QueryData("figures").QueryLong("1"));
				redis.GetDatabase().HashSet(key, "1", 400);
				// 10029 is expected to return every fun of the id: the 400 just written to Redis
				// for fun 1, next to the 50 stored earlier for fun 2. The 10004 read that follows
				// then sees 400 as well.
				DData refreshed = await this.Send(10029, new DData("id", id, "cls", 7));
				Assert.Equal(400, refreshed.QueryData("figures").QueryLong("1"));
				Assert.Equal(50, refreshed.QueryData("figures").QueryLong("2"));
				Assert.Equal(400, (await this.Send(10004, new DData("cls", 7, "fun", "1", "id", id))).QueryLong("power"));
			}
			finally
			{
				redis.GetDatabase().KeyDelete(key);
			}
		}

		[Fact]
		public async Task DailyBossDamageIsAddedUp()
		{
			string nick = "n" + Guid.NewGuid().ToString("N");
			// The key is built from DateMgr.Game.GetDayStartTime(), so the test reads the same day
			// hash the program writes.
			string key = "dailyboss:" + DateMgr.Game.GetDayStartTime();
			using var redis = ConnectionMultiplexer.Connect("127.0.0.1:6379");
			try
			{
				await this.Send(17103, new DData("nick", nick, "damage", 30));
				await this.Send(17103, new DData("nick", nick, "damage", 12));
				// Two sends of 30 and 12 for one nick must add up to 42 in its field rather than
				// overwrite it.
				Assert.Equal(42, (long)redis.GetDatabase().HashGet(key, nick));
			}
			finally
			{
				// Only this nick's field is removed, since the day hash holds other entries.
				redis.GetDatabase().HashDelete(key, nick);
			}
		}
	}
}
