/*
 * Checks DData's typed reads and conversions, its JSON and byte round trips, lists read after a
 * JSON restore, and HTTP parameter parsing. Sample builds one record with a value of each stored
 * kind, and AssertSample holds the reads that every round trip must still satisfy.
 */
using ETModel;
using Xunit;

namespace Tests
{
	public class DDataTests
	{
		private static DData Sample()
		{
			// 5000000000 is outside int range, so the long read is checked on a value an int
			// cannot hold.
			var data = new DData("i", 7, "l", 5000000000L, "s", "text", "b", true, "d", 1.5, "fix", Fix64.New(2.25));
			data.Set("ints", new[] { 1, 2, 3 });
			data.Set("longs", new List<long> { 4, 5 });
			data.Set("names", new List<string> { "a", "b" });
			data.SetData("child", new DData("n", 1));
			data.Set("rows", new List<DData> { new DData("r", 1), new DData("r", 2) });
			return data;
		}

		private static void AssertSample(DData data)
		{
			Assert.Equal(7L, data.QueryLong("i"));
			Assert.Equal(7, data.QueryInt("i"));
			Assert.Equal(5000000000L, data.QueryLong("l"));
			Assert.Equal("text", data.QueryString("s"));
			Assert.True(data.QueryBoolean("b"));
			Assert.Equal(1.5, data.QueryDouble("d"));
			Assert.Equal(Fix64.New(2.25), data.QueryFix64("fix"));
			Assert.Equal(new[] { 1, 2, 3 }, data.QueryIntArray("ints"));
			Assert.Equal(new List<long> { 4, 5 }, data.QueryLongList("longs"));
			Assert.Equal(new List<string> { "a", "b" }, data.QueryStringList("names"));
			Assert.Equal(1, data.QueryData("child").QueryInt("n"));
			Assert.Equal(2, data.QueryDataArray("rows")[1].QueryInt("r"));
		}

		[Fact]
		public void TypedReadsConvertWhatIsStored()
		{
			AssertSample(Sample());
			var data = new DData("n", "42", "f", 3.9);
			Assert.Equal(42, data.QueryInt("n"));
			// A stored "42" is parsed, and 3.9 reads as 3, truncated rather than rounded.
			Assert.Equal(3, data.QueryInt("f"));
			Assert.Equal(9, data.QueryInt("missing", 9));
			Assert.Null(data.QueryString("missing"));
			// Asking for a DData under a key that holds a string gives null.
			Assert.Null(data.QueryData("n"));
			Assert.Null(data.QueryDataArray("missing"));
			// With true, a missing key yields an empty array instead of null.
			Assert.Empty(data.QueryDataArray("made", true));
		}

		[Fact]
		public void JsonRoundTripKeepsValuesReadableAsTheTypeAsked()
		{
			DData data = DData.RestoreJson(Sample().ToRedis());
			AssertSample(data);
			// JSON brings 7 back as a long, yet QueryInt still reads it as 7; the byte path keeps
			// it an int.
			Assert.IsType<long>(data["i"]);
		}

		[Fact]
		public void BytesRoundTripIsADeepCopy()
		{
			DData source = Sample();
			DData copy = DData.FromBytes(source.ToBytes());
			AssertSample(copy);
			Assert.IsType<int>(copy["i"]);
			// Changes to the copy's child record and list must not show in the source, so the byte
			// round trip copies nested values.
			copy.QueryData("child").SetInt("n", 2);
			copy.QueryLongList("longs").Add(6);
			Assert.Equal(1, source.QueryData("child").QueryInt("n"));
			Assert.Equal(2, source.QueryLongList("longs").Count);
		}

		[Fact]
		public void ListsReadFromJsonAreLiveAfterTheFirstRead()
		{
			DData data = DData.RestoreJson("{\"sq\":[1,2],\"m\":[]}");
			// After the first read the list stays stored under its key, so Add shows up on the
			// next read.
			data.QueryIntList("sq").Add(3);
			Assert.Equal(new List<int> { 1, 2, 3 }, data.QueryIntList("sq"));
			data.QueryDataList("m").Add(new DData("k", 1));
			Assert.Single(data.QueryDataArray("m"));
		}

		[Fact]
		public void HttpParamsAreReadAsStrings()
		{
			DData data = DData.RestoreHttpParam("a=1&b=x y&c=", System.Text.Encoding.UTF8);
			Assert.Equal(1, data.QueryInt("a"));
			Assert.Equal("x y", data.QueryString("b"));
			// A key with nothing after = reads as an empty string, not null.
			Assert.Equal("", data.QueryString("c"));
		}
	}
}
