/*
 * Tests in the "Program" collection that send inner jobs to the running program at
 * fixture.InnerAddress and check the replies, component state, Mongo audit logs and Redis login
 * keys. Each job, and each read of component state, goes through fixture.Run. The login tests pick
 * a random dist and fresh account names, and they delete those Redis keys in finally. The web
 * admin test talks HTTP straight to fixture.HttpUrl.
 */
using System.Net;
using ETModel;
using StackExchange.Redis;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Manager, admin, web admin, platform mail and login jobs through the started program.
	/// </summary>
	[Collection("Program")]
	public class AdminLoginTests
	{
		private readonly ProgramFixture fixture;

		public AdminLoginTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		private Task<DData> Send(ushort msgId, DData args) => this.fixture.Run(() => InnerCommand.Send(this.fixture.InnerAddress, msgId, args));

		[Fact]
		public async Task ReportedStateIsKeptByAppId()
		{
			// Job 1001 keeps the reported state under appId 71 and adds a receive time "at".
			await this.Send(1001, new DData("appId", 71, "online", 3));
			DData state = await this.fixture.Run(() => ETTask<DData>.FromResult(SingleComponent<ManagerServerComponent>.Instance.States[71]));
			Assert.Equal(3, state.QueryInt("online"));
			Assert.True(state.QueryLong("at") > 0);
		}

		[Fact]
		public async Task LoadedListsAreKeptAndAnswered()
		{
			// Three accounts with one duplicate give count 2, since WhiteListComponent.Accounts is
			// a HashSet.
			DData white = await this.Send(1008, new DData("list", new List<string> { "a1", "a2", "a1" }));
			DData words = await this.Send(1009, new DData("list", new List<string> { "bad" }));
			// Dists 1001 and 1002 are both given alias 1, and the reply echoes the map.
			DData alias = await this.Send(1010, new DData("alias", new DData("1001", 1, "1002", 1)));

			Assert.Equal(2, white.QueryInt("count"));
			Assert.Equal(new[] { "bad" }, words.QueryStringList("list"));
			Assert.Equal(1, alias.QueryData("alias").QueryInt("1002"));
			await this.fixture.Run(async () =>
			{
				Assert.Contains("a2", SingleComponent<WhiteListComponent>.Instance.Accounts);
				Assert.Equal(new[] { "bad" }, SingleComponent<WordFilterComponent>.Instance.Words);
				Assert.Equal(1, SingleComponent<DistAliasComponent>.Instance.Alias[1001]);
			});
		}

		[Fact]
		public async Task AdminOperationsRunOnTheWebAdmin()
		{
			string key = Guid.NewGuid().ToString("N");
			// Job 1007 writes 5 and job 1006 reads 5 back, ignoring the extra field. Job 1005
			// writes 6 and reads 6. So all three reach the same web admin store.
			await this.Send(1007, new DData("cmd", "Set", "args", new DData("key", key, "value", 5)));
			DData viaManager = await this.Send(1006, new DData("cmd", "Get", "args", new DData("key", key), "extra", 1));
			await this.Send(1005, new DData("cmd", "Set", "args", new DData("key", key, "value", 6)));
			DData viaAdmin = await this.Send(1005, new DData("cmd", "Get", "args", new DData("key", key)));
			// An unknown cmd gives code 1 and a message containing "unknown cmd".
			DData unknown = await this.Send(1006, new DData("cmd", "Nope", "args", new DData()));

			Assert.Equal(5, viaManager.QueryInt("value"));
			Assert.Equal(6, viaAdmin.QueryInt("value"));
			Assert.Equal(1, unknown.QueryInt("code"));
			Assert.Contains("unknown cmd", unknown.QueryString("msg"));
		}

		[Fact]
		public async Task PlatformMailIsAuditedAndARefusedLeidianAuditIsDropped()
		{
			// Fresh tids keep the audit query limited to this test's logs.
			string[] tids = { Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), Guid.NewGuid().ToString() };
			// A mail with two roles passes with code 0 and count 2, the number of roles. A mail
			// with no roles is refused with code 2, and job 3006 also answers code 2.
			DData passed = await this.Send(3005, new DData("_tid", tids[0], "title", "t", "roles", new List<string> { "r1", "r2" }));
			DData refused = await this.Send(3005, new DData("_tid", tids[1], "title", "t"));
			DData hiveRefused = await this.Send(3006, new DData("_tid", tids[2], "title", "t"));

			Assert.Equal(0, passed.QueryInt("code"));
			Assert.Equal(2, passed.QueryInt("count"));
			Assert.Equal(2, refused.QueryInt("code"));
			Assert.Equal(2, hiveRefused.QueryInt("code"));
			List<AdminAuditLog> logs = await this.fixture.Run(() => Mongo.Admin.FindAsync<AdminAuditLog>(l => tids.Contains(l.Id)));
			// Only tids 0 and 2 have logs, so the refused 3005 mail leaves none while the refused
			// 3006 mail is logged as SendMailRoleAttach. Ordering by position in tids makes the
			// check independent of Mongo's return order.
			Assert.Equal(new[] { tids[0], tids[2] }, logs.Select(l => l.Id).OrderBy(id => Array.IndexOf(tids, id)));
			Assert.Equal("SendMailRoleAttach", logs.Single(l => l.Id == tids[2]).Operation);
		}

		[Fact]
		public async Task WebAdminStandInIsServedByHttpComponent()
		{
			using var client = new HttpClient();
			string root = this.fixture.HttpUrl + "webadmin/";

			// TestRequest is an exact route. Any cmd/{name} is routed by prefix, so an unknown
			// name still gets a JSON reply.
			HttpResponseMessage exact = await client.GetAsync(root + "TestRequest");
			HttpResponseMessage prefix = await client.PostAsync(root + "cmd/Nope", new StringContent("{}", System.Text.Encoding.UTF8, "application/json"));
			HttpResponseMessage missing = await client.GetAsync(root + "cmd/Get");
			HttpResponseMessage wrongMethod = await client.PutAsync(root + "cmd/Get", new StringContent("{}"));
			// A form's encoded & and = stay in their values.
			HttpResponseMessage form = await client.PostAsync(root + "cmd/Set", new StringContent("key=a%26b&value=c%3Dd", System.Text.Encoding.UTF8, "application/x-www-form-urlencoded"));

			Assert.Equal(HttpStatusCode.OK, exact.StatusCode);
			Assert.NotNull(DData.RestoreJson(await exact.Content.ReadAsStringAsync()).QueryString("RemoteEndPoint"));
			Assert.Equal("unknown cmd Nope", DData.RestoreJson(await prefix.Content.ReadAsStringAsync()).QueryString("msg"));
			// A GET to cmd/Get gives 404, while a PUT to the same path gives 405.
			Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
			Assert.Equal(HttpStatusCode.MethodNotAllowed, wrongMethod.StatusCode);
			DData set = DData.RestoreJson(await form.Content.ReadAsStringAsync());
			// The tuple checks both decoded values in one assert.
			Assert.Equal(("a&b", "c=d"), (set.QueryString("key"), set.QueryString("value")));
		}

		/// <summary>
		/// Connects to the local Redis directly and removes the dist's key, the dist's field in
		/// login:registered and each account's key.
		/// </summary>
		private static void DeleteLoginKeys(int dist, params string[] accounts)
		{
			using var redis = ConnectionMultiplexer.Connect("127.0.0.1:6379");
			IDatabase db = redis.GetDatabase();
			db.KeyDelete("login:dist:" + dist);
			db.HashDelete("login:registered", dist);
			foreach (string account in accounts)
			{
				db.KeyDelete("login:account:" + account);
			}
		}

		[Fact]
		public async Task RolesAreBoundCountedMovedAndUnbound()
		{
			// A random dist and new account names keep this test apart from other runs.
			int dist = Random.Shared.Next(100000, 900000);
			string a = "acc" + Guid.NewGuid().ToString("N"), b = "acc" + Guid.NewGuid().ToString("N");
			try
			{
				// Jobs 4013 and 4002 both bind roles to the account, so the third bind gives num
				// 3. Binding r1, which account a already holds, to account b is refused.
				Assert.Equal(1, (await this.Send(4013, new DData("account", a, "dist", dist, "role", "r1"))).QueryInt("num"));
				await this.Send(4013, new DData("account", a, "dist", dist, "role", "r2"));
				Assert.Equal(3, (await this.Send(4002, new DData("account", a, "dist", dist, "guid", "r3"))).QueryInt("num"));
				Assert.Equal("role bound to another account", (await this.Send(4013, new DData("account", b, "dist", dist, "role", "r1"))).QueryString("msg"));
				// Job 4007 counts the dist's roles, and job 4010 gives an account's role count for
				// each dist.
				Assert.Equal(3, (await this.Send(4007, new DData("dist", dist))).QueryInt("num"));
				Assert.Equal(3, (await this.Send(4010, new DData("account", a))).QueryData("dists").QueryInt(dist.ToString()));

				// Job 4014 moves r1 from a to b. Afterwards a holds r2 and r3, and b holds one
				// role on the dist.
				Assert.Equal(0, (await this.Send(4014, new DData("account", a, "target", b, "dist", dist, "role", "r1"))).QueryInt("code"));
				DData infoA = await this.Send(3002, new DData("account", a));
				DData infoB = await this.Send(3002, new DData("account", b));
				Assert.Equal(new[] { "r2", "r3" }, infoA.QueryDataList("roles").Select(r => r.QueryString("role")).OrderBy(r => r));
				Assert.Equal(dist, infoB.QueryDataList("roles").Single().QueryInt("dist"));

				// Account a no longer holds r1, so unbinding or moving it from a is refused.
				// Unbinding it from b answers num 2: the dist goes from 3 roles to 2, which shows
				// num counts the dist and not the account.
				Assert.Equal("role not bound", (await this.Send(4012, new DData("account", a, "dist", dist, "role", "r1"))).QueryString("msg"));
				Assert.Equal("role not bound", (await this.Send(4014, new DData("account", a, "target", b, "dist", dist, "role", "r1"))).QueryString("msg"));
				Assert.Equal(2, (await this.Send(4012, new DData("account", b, "dist", dist, "role", "r1"))).QueryInt("num"));
				Assert.Equal(2, (await this.Send(4007, new DData("dist", dist))).QueryInt("num"));
				Assert.Equal("missing account", (await this.Send(4010, new DData())).QueryString("msg"));
			}
			finally
			{
				DeleteLoginKeys(dist, a, b);
			}
		}

		[Fact]
		public async Task LoginNeedsTheDistsGameServerReported()
		{
			int dist = Random.Shared.Next(100000, 900000);
			string a = "acc" + Guid.NewGuid().ToString("N");
			try
			{
				await this.Send(4013, new DData("account", a, "dist", dist, "role", "r1"));
				// Login is refused until job 4001 has reported the dist's game server. After the
				// report, login lists the account's roles and the server state with online 12.
				Assert.Equal("dist not open", (await this.Send(4015, new DData("account", a, "dist", dist))).QueryString("msg"));
				await this.Send(4001, new DData("dist", dist, "online", 12));
				DData login = await this.Send(4015, new DData("account", a, "dist", dist));

				Assert.Equal(new[] { "r1" }, login.QueryStringList("roles"));
				Assert.Equal(12, login.QueryData("server").QueryInt("online"));
				Assert.Equal("missing account", (await this.Send(4015, new DData("dist", dist))).QueryString("msg"));
			}
			finally
			{
				DeleteLoginKeys(dist, a);
			}
		}
	}
}
