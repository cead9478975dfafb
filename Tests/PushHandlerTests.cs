/*
 * Checks that records queued in a role's push hash run through their named handler when the role
 * loads, offline via GetOrLoad or at login, and that the hash is empty afterwards. Push stores
 * each record under its order number as JSON holding the handler name and its arguments.
 */
using ETModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Records pushed to a role ({guid}:push) run through their IPushHandler when the role is
	/// loaded: offline by PlayerComponent.GetOrLoad, or at login.
	/// </summary>
	[Collection("Program")]
	public class PushHandlerTests
	{
		private readonly ProgramFixture fixture;

		public PushHandlerTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		internal static ETTask Push(string guid, int order, string name, DData args) =>
			Redis.USER.SetHashAsync(RedisConst.GenerateKey(guid, "push"), order.ToString(), new DData("Name", name, "args", args).ToJson());

		[Fact]
		public async Task TrainingCampSettlementMailsTheScores()
		{
			string guid = "rq" + Random.Shared.Next(1000000, int.MaxValue);
			try
			{
				await this.fixture.Run(async () =>
				{
					await RepairTests.Store(guid, role => role.Profile.SetData("castleTrainCamp", new DData("train", 7)));

					// The offline load applies this one record: f 4 becomes the progress of task
					// 1129, and the train entry stored above is removed.
					await Push(guid, 1, "TrainBalanceResult", new DData("f", 4));
					Player offline = await PlayerComponent.Instance.GetOrLoad(RadixHelper.UID(guid));
					Assert.Equal(4, offline.Role.GetTaskProg(1129));
					Assert.False(offline.Role.Profile.GetData("castleTrainCamp").ContainsKey("train"));

					await Push(guid, 10, "TrainBalanceResult", new DData("s", 3, "f", 2, "b", true, "time", 123));
					// A record naming no handler sits between the others and is expected not to
					// stop them from running.
					await Push(guid, 2, "NoSuchHandler", new DData("s", 5));
					await Push(guid, 11, "TrainBalanceResult", new DData("s", 0, "f", -1));
					Session session = await this.fixture.Login(guid);
					Role role = PlayerComponent.Instance.Get(RadixHelper.UID(guid)).Role;
					Assert.Equal(3, role.GetTaskProg(1130));
					// Task 1129 sums f over both loads, 4 + 2 = 6, while the record with s 0 and f
					// -1 leaves both totals as they were.
					Assert.Equal(6, role.GetTaskProg(1129));
					Assert.Empty(await Redis.USER.GetHashAllAsync(RedisConst.GenerateKey(guid, "push")));
					Game.Scene.GetComponent<NetworkComponent>().Remove(session.InstanceId);

					List<DData> mails = await RepairTests.Mails(guid);
					Assert.Equal(new[] { "1136x4", "1135x3,1136x2" }, mails.Select(RepairTests.Attach));
					Assert.Equal("Mail_CastleTrainCampSettleContent", mails[0].QueryString("content"));
					Assert.Equal("Mail_CastleTrainCampContent", mails[1].QueryString("content"));
					Assert.Equal("Mail_CastleTrainCampTitle", mails[1].QueryString("title"));
					Assert.Equal(123, mails[1].QueryLong("time"));
					return true;
				});
			}
			finally
			{
				ProgramFixture.DeleteKeys($"{guid}:*");
			}
		}
	}
}
