/*
 * Round-trips gameplay data through the local Redis. A ZoneCup domain is created under a random
 * id, and its profile, members, votes and matches are changed. It is saved and then created again,
 * and each value must read back. A WandengModule subclass counts SaveValues calls: two SaveAsync
 * calls must write the dirty record once, empty Dirties, and store the nested ledger and the
 * top-level field in the "Wandeng" hash. Each test removes its Redis data in a finally block.
 */
using ETModel;
using StackExchange.Redis;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Domains and theme modules loaded from and saved to the real Redis.
	/// </summary>
	[Collection("Program")]
	public class GameplayDomainTests
	{
		private readonly ProgramFixture fixture;

		public GameplayDomainTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		[Fact]
		public async Task ZoneCupSavedChangesAreLoadedAgain()
		{
			// A random id in [100000, 900000) keeps this cup apart from other data, and the
			// cleanup pattern ZoneCup:{id}:* relies on it.
			int id = Random.Shared.Next(100000, 900000);
			try
			{
				ZoneCup loaded = await this.fixture.Run(async () =>
				{
					ZoneCup cup = await GameplayDomain.Create<ZoneCup>(id);
					// The id is fresh, so the first Create must give an empty cup.
					Assert.True(cup.IsEmpty);
					cup.Profile.Version = 5;
					cup.Profile.SetScoreRound(1, new[] { 3, 4 });
					cup.Members.AddMember("g1", 1, 10);
					cup.VoteUsers.SetVote("r1", 2, 5);
					cup.VoteMatches.AddMatch(1, new DData("p1", "g1")).Seed = 77;
					await cup.SaveAsync();
					// Creating again with the same id must read what SaveAsync stored, not the
					// instance changed above.
					return await GameplayDomain.Create<ZoneCup>(id);
				});

				Assert.Equal(5, loaded.Profile.Version);
				Assert.Equal(new[] { 3, 4 }, loaded.Profile.GetScoreRound(1));
				Assert.Equal(10, loaded.Members.GetMember("g1").Score);
				// Checks both lookups: by guid "g1" and by the position 1 it was added with.
				Assert.Equal("g1", loaded.Members.GetMember(1).Guid);
				Assert.Equal((2, 5), loaded.VoteUsers.GetVote("r1"));
				Assert.Equal(77, loaded.VoteMatches.GetMatch(1).Seed);
				Assert.Equal("g1", loaded.VoteMatches.GetMatch(1).Guid1);
			}
			finally
			{
				// Runs even when an assertion fails, so saved keys never leak into later runs.
				ProgramFixture.DeleteKeys($"ZoneCup:{id}:*");
			}
		}

		private class CountingWandengModule : WandengModule
		{
			/// <summary>
			/// Counts how many times the module hands a batch to storage; base.SaveValues still
			/// does the real write.
			/// </summary>
			public int Writes;

			protected override ETTask SaveValues(Dictionary<string, string> values)
			{
				this.Writes++;
				return base.SaveValues(values);
			}
		}

		[Fact]
		public async Task WandengModuleWritesDirtyRecordsOnce()
		{
			// A random second argument gives an index that no other run shares.
			string index = ThemeModuleData.GetIndex(263, Random.Shared.Next(1, int.MaxValue));
			var module = new CountingWandengModule();
			try
			{
				string saved = await this.fixture.Run(async () =>
				{
					var data = (WandengData)module.New(index, new DData());
					data.GetLedgerState().SetInt("day", 1);
					data.SetDirty();
					data.SetLong("periodEnd", 9);
					await module.SaveAsync();
					// With nothing dirty after the first save, this call must not reach
					// SaveValues, so Writes stays 1.
					await module.SaveAsync();
					return await Redis.USER.GetHashAsync("Wandeng", index);
				});

				Assert.Equal(1, module.Writes);
				Assert.Empty(module.Dirties);
				DData record = DData.RestoreJson(saved);
				Assert.Equal(1, record.QueryData("ledger").QueryInt("day"));
				Assert.Equal(9, record.QueryLong("periodEnd"));
			}
			finally
			{
				// A direct connection deletes the hash field outside fixture.Run, so cleanup still
				// runs if the fixture's run failed.
				using var redis = ConnectionMultiplexer.Connect("127.0.0.1:6379");
				redis.GetDatabase().HashDelete("Wandeng", index);
			}
		}
	}
}
