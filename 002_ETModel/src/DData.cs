/*
 * A string-keyed bag of loosely typed values with three ways in and out. Typed queries convert
 * whatever is stored: numbers, numeric strings, bools and enums are all read as numbers through
 * TryLong and TryDouble. List and array queries convert a stored collection once and write the
 * result back under the same key. ToBytes and FromBytes use a tagged binary format that keeps
 * element types, and the copy constructor deep-copies through it. ToJson and RestoreJson go
 * through System.Text.Json, which drops exact types, so anything read back from JSON depends on
 * the converting queries.
 */
using System.Collections;
using System.Text;
using System.Text.Json;

namespace ETModel
{
	/// <summary>
	/// A string-keyed value map: numbers, strings, bools, nested DData, arrays and lists. Typed
	/// reads convert what is stored, so an int written comes back from QueryLong and a number read
	/// back from JSON or bytes comes back as the type asked.
	/// </summary>
	public class DData : IEnumerable<KeyValuePair<string, object>>, IRankEntry
	{
		/// <summary>
		/// The only state: every setter, query and both formats read or write this one dictionary.
		/// </summary>
		private readonly Dictionary<string, object> map = new Dictionary<string, object>();

		public DData()
		{
		}

		/// <summary>
		/// Alternating keys and values.
		/// </summary>
		public DData(params object[] keyValues)
		{
			// Steps by two, so a trailing key with no value is dropped, and a repeated key keeps
			// its last value.
			for (int i = 0; i + 1 < keyValues.Length; i += 2)
			{
				map[(string)keyValues[i]] = keyValues[i + 1];
			}
		}

		/// <summary>
		/// A deep copy of source.
		/// </summary>
		public DData(DData source)
		{
			if (source != null)
			{
				// Copies by writing source to bytes and reading them back, so nothing is shared.
				// Types still narrow on the way: short, byte and enum values come back as int,
				// uint and ulong as long, and unknown types as their ToString text. A null source
				// leaves the map empty.
				map = FromBytes(source.ToBytes()).map;
			}
		}

		public int Count => map.Count;

		/// <summary>
		/// As a rank board entry {guid, score}.
		/// </summary>
		string IRankEntry.Guid => QueryString("guid");

		public ICollection<string> Keys => map.Keys;

		public ICollection<object> Values => map.Values;

		public object this[string key]
		{
			// Returns null both for a missing key and for a stored null, so the two can't be told
			// apart here; use ContainsKey for that.
			get => map.TryGetValue(key, out var value) ? value : null;
			set => map[key] = value;
		}

		public bool ContainsKey(string key) => map.ContainsKey(key);

		public bool Remove(string key) => map.Remove(key);

		public void Clear() => map.Clear();

		public void Add(string key, object value) => map.Add(key, value);

		public void Set(string key, object value) => map[key] = value;

		public void SetInt(string key, int value) => map[key] = value;

		public void SetLong(string key, long value) => map[key] = value;

		public void SetString(string key, string value) => map[key] = value;

		public void SetBoolean(string key, bool value) => map[key] = value;

		public void SetData(string key, DData value) => map[key] = value;

		/// <summary>
		/// A missing or non-numeric value counts as 0, and the sum is stored as an int whatever
		/// type was there before: a stored long 5 plus 3 becomes int 8.
		/// </summary>
		public void AddInt(string key, int delta) => map[key] = QueryInt(key) + delta;

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => map.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => map.GetEnumerator();

		/// <summary>
		/// The stored value as it is, null when absent.
		/// </summary>
		public object Query(string key) => this[key];

		public T Query<T>(string key)
		{
			if (!map.TryGetValue(key, out var value) || value == null)
			{
				return default;
			}
			if (value is T t)
			{
				return t;
			}
			try
			{
				// Used only when the stored type differs: a stored long 7 read as int gives 7,
				// while "abc" read as int throws inside ChangeType and yields default, 0.
				return (T)System.Convert.ChangeType(value, typeof(T));
			}
			catch (Exception)
			{
				return default;
			}
		}

		/// <summary>
		/// Goes through TryLong and then casts to int: a double 3.9 becomes 3, the string "12"
		/// becomes 12, and a long outside the int range wraps.
		/// </summary>
		public int QueryInt(string key, int def = 0) => map.TryGetValue(key, out var v) && TryLong(v, out long l) ? (int)l : def;

		public long QueryLong(string key, long def = 0) => map.TryGetValue(key, out var v) && TryLong(v, out long l) ? l : def;

		public double QueryDouble(string key, double def = 0) => map.TryGetValue(key, out var v) && TryDouble(v, out double d) ? d : def;

		public bool QueryBoolean(string key, bool def = false)
		{
			if (!map.TryGetValue(key, out var v) || v == null)
			{
				return def;
			}
			switch (v)
			{
				case bool b:
					return b;
				case string s:
					// Tries "true" or "false" first and then a number, so "2" gives true, "0"
					// gives false and "yes" gives def.
					return bool.TryParse(s, out bool r) ? r : TryDouble(s, out double d) ? d != 0 : def;
				default:
					return TryDouble(v, out double n) ? n != 0 : def;
			}
		}

		public string QueryString(string key, string def = null)
		{
			if (!map.TryGetValue(key, out var v) || v == null)
			{
				return def;
			}
			// Non-strings are formatted with the invariant culture, so a double 1.5 always reads
			// back as "1.5", never "1,5".
			return v as string ?? System.Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// No conversion here: a value of any other type gives null, just like a missing key.
		/// </summary>
		public DData QueryData(string key) => map.TryGetValue(key, out var v) ? v as DData : null;

		public Fix3 QueryFix3(string key) => Query<Fix3>(key);

		public Fix64 QueryFix64(string key)
		{
			if (!map.TryGetValue(key, out var v))
			{
				return Fix64.zero;
			}
			if (v is Fix64 f)
			{
				return f;
			}
			// A stored null or a non-numeric value gives Fix64.zero rather than def-style
			// handling.
			return TryDouble(v, out double d) ? Fix64.New(d) : Fix64.zero;
		}

		public int[] QueryIntArray(string key)
		{
			if (!map.TryGetValue(key, out var v) || v == null)
			{
				return null;
			}
			if (v is int[] array)
			{
				return array;
			}
			if (v is not IEnumerable items || v is string)
			{
				return null;
			}
			var result = items.Cast<object>().Select(o => TryLong(o, out long l) ? (int)l : 0).ToArray();
			// The converted array replaces the stored collection, so the next call returns this
			// same array and edits to it stay in the DData. Non-numeric elements became 0.
			map[key] = result;
			return result;
		}

		public List<int> QueryIntList(string key) => QueryList<int>(key);

		public List<long> QueryLongList(string key) => QueryList<long>(key);

		public List<string> QueryStringList(string key) => QueryList<string>(key);

		/// <summary>
		/// The stored list itself, so that changes to it stay in this DData; a stored array or a
		/// list of another element type is converted once and stored back.
		/// </summary>
		public List<T> QueryList<T>(string key)
		{
			if (!map.TryGetValue(key, out var v) || v == null)
			{
				return null;
			}
			if (v is List<T> list)
			{
				return list;
			}
			if (v is not IEnumerable items || v is string)
			{
				return null;
			}
			list = new List<T>();
			foreach (object item in items)
			{
				list.Add(ConvertTo<T>(item));
			}
			// Stored back so that later edits to the returned list persist. For example, a
			// List<long> read from JSON and asked for as ints is replaced by a new List<int>.
			map[key] = list;
			return list;
		}

		public List<DData> QueryDataList(string key, bool create = false)
		{
			var list = QueryList<DData>(key);
			if (list == null && create)
			{
				list = new List<DData>();
				// With create, an empty list is stored before returning, so items the caller adds
				// are kept.
				map[key] = list;
			}
			return list;
		}

		public DData[] QueryDataArray(string key, bool create = false)
		{
			if (map.TryGetValue(key, out var v) && v is DData[] array)
			{
				return array;
			}
			var list = QueryDataList(key, create);
			if (list == null)
			{
				return null;
			}
			// A copy of the stored list: changes to the DData elements persist, but adding or
			// removing array slots does not. With create, the empty stored list is a different
			// object from the empty array returned.
			return list.ToArray();
		}

		private static T ConvertTo<T>(object item)
		{
			if (item is T t)
			{
				return t;
			}
			Type type = typeof(T);
			if (type == typeof(int))
			{
				return (T)(object)(TryLong(item, out long l) ? (int)l : 0);
			}
			if (type == typeof(long))
			{
				return (T)(object)(TryLong(item, out long l) ? l : 0L);
			}
			if (type == typeof(string))
			{
				return (T)(object)System.Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture);
			}
			if (type == typeof(double))
			{
				return (T)(object)(TryDouble(item, out double d) ? d : 0d);
			}
			// Only int, long, string and double convert; for any other T a mismatched item becomes
			// default.
			return default;
		}

		private static bool TryLong(object v, out long result)
		{
			switch (v)
			{
				case long l:
					result = l;
					return true;
				case int i:
					result = i;
					return true;
				case short s:
					result = s;
					return true;
				case byte b:
					result = b;
					return true;
				case uint u:
					result = u;
					return true;
				case ulong ul:
					result = (long)ul;
					return true;
				case bool flag:
					result = flag ? 1 : 0;
					return true;
				// Enums are taken as their numeric value before any string or double handling.
				case Enum e:
					result = System.Convert.ToInt64(e);
					return true;
				// Only whole-number text parses here. Text such as "3.5" fails this case and falls
				// through to TryDouble, giving 3.
				case string str when long.TryParse(str, out result):
					return true;
			}
			if (TryDouble(v, out double d))
			{
				// The cast truncates toward zero, so -2.7 becomes -2.
				result = (long)d;
				return true;
			}
			result = 0;
			return false;
		}

		private static bool TryDouble(object v, out double result)
		{
			switch (v)
			{
				case double d:
					result = d;
					return true;
				case float f:
					result = f;
					return true;
				case Fix64 fix:
					result = (double)fix;
					return true;
				case string s:
					return double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
				case bool:
				case null:
					result = 0;
					return false;
				case IConvertible c when v is not DateTime:
					result = c.ToDouble(System.Globalization.CultureInfo.InvariantCulture);
					return true;
			}
			result = 0;
			return false;
		}

		#region bytes

		/// <summary>
		/// Each tag's byte is its position in this list, so the order is part of the stored format.
		/// Inserting or reordering members changes the meaning of bytes already stored.
		/// </summary>
		private enum Tag : byte
		{
			Null, Bool, Int, Long, Double, Float, String, Data, IntArray, LongArray, StringArray, DataArray, List, Fix64,
		}

		public byte[] ToBytes()
		{
			using var stream = new MemoryStream();
			// The writer is disposed, and so flushed, before ToArray reads the stream; leaveOpen
			// keeps the stream usable after that.
			using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
			{
				WriteData(writer, this);
			}
			return stream.ToArray();
		}

		public static DData FromBytes(byte[] bytes)
		{
			using var reader = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8);
			return ReadData(reader);
		}

		private static void WriteData(BinaryWriter writer, DData data)
		{
			// Layout: an Int32 entry count, then for each entry its key as a length-prefixed UTF-8
			// string followed by its tagged value.
			writer.Write(data.map.Count);
			foreach (var kv in data.map)
			{
				writer.Write(kv.Key);
				WriteValue(writer, kv.Value);
			}
		}

		private static DData ReadData(BinaryReader reader)
		{
			var data = new DData();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				string key = reader.ReadString();
				data.map[key] = ReadValue(reader);
			}
			return data;
		}

		private static void WriteValue(BinaryWriter writer, object value)
		{
			switch (value)
			{
				case null:
					writer.Write((byte)Tag.Null);
					break;
				case bool b:
					writer.Write((byte)Tag.Bool);
					writer.Write(b);
					break;
				// These come back as plain int, so an enum loses its type. uint and ulong become
				// long in the next case, where a ulong above long.MaxValue makes Convert.ToInt64
				// throw OverflowException.
				case int or short or byte or Enum:
					writer.Write((byte)Tag.Int);
					writer.Write(System.Convert.ToInt32(value));
					break;
				case long or uint or ulong:
					writer.Write((byte)Tag.Long);
					writer.Write(System.Convert.ToInt64(value));
					break;
				case double d:
					writer.Write((byte)Tag.Double);
					writer.Write(d);
					break;
				case float f:
					writer.Write((byte)Tag.Float);
					writer.Write(f);
					break;
				case string s:
					writer.Write((byte)Tag.String);
					writer.Write(s);
					break;
				case DData data:
					writer.Write((byte)Tag.Data);
					WriteData(writer, data);
					break;
				case Fix64 fix:
					writer.Write((byte)Tag.Fix64);
					// Writes the raw internal value, so Fix64 round-trips exactly here, unlike in
					// JSON, where it becomes a double.
					writer.Write(fix.internal_value);
					break;
				case int[] ints:
					writer.Write((byte)Tag.IntArray);
					writer.Write(ints.Length);
					foreach (int i in ints)
					{
						writer.Write(i);
					}
					break;
				case long[] longs:
					writer.Write((byte)Tag.LongArray);
					writer.Write(longs.Length);
					foreach (long l in longs)
					{
						writer.Write(l);
					}
					break;
				case string[] strings:
					writer.Write((byte)Tag.StringArray);
					writer.Write(strings.Length);
					foreach (string s in strings)
					{
						// A flag precedes each element because both null and "" are written as an
						// empty string; the flag tells them apart on read.
						writer.Write(s != null);
						writer.Write(s ?? "");
					}
					break;
				case DData[] datas:
					writer.Write((byte)Tag.DataArray);
					writer.Write(datas.Length);
					foreach (DData d in datas)
					{
						// Each element carries its own tag, so a null entry is written as Tag.Null
						// and read back as null.
						WriteValue(writer, d);
					}
					break;
				// Comes after the typed arrays because any array is also an IList. A double[] is
				// not generic and lands here as kind 0, so it reads back as a List<object>.
				case IList list:
					// The element type is kept so that List<long>, List<string> and List<DData>
					// come back as what was stored.
					writer.Write((byte)Tag.List);
					Type elementType = list.GetType().IsGenericType ? list.GetType().GetGenericArguments()[0] : typeof(object);
					// The kind code sent on the wire: 1 int, 2 long, 3 string, 4 DData, 0 anything
					// else. A List<double>, for instance, is written as kind 0.
					writer.Write(elementType == typeof(int) ? 1 : elementType == typeof(long) ? 2 : elementType == typeof(string) ? 3 : elementType == typeof(DData) ? 4 : 0);
					writer.Write(list.Count);
					foreach (object item in list)
					{
						WriteValue(writer, item);
					}
					break;
				default:
					// Any other type is stored as its ToString text, so it reads back as a string,
					// not as its own type.
					writer.Write((byte)Tag.String);
					writer.Write(value.ToString());
					break;
			}
		}

		private static object ReadValue(BinaryReader reader)
		{
			var tag = (Tag)reader.ReadByte();
			switch (tag)
			{
				case Tag.Null:
					return null;
				case Tag.Bool:
					return reader.ReadBoolean();
				case Tag.Int:
					return reader.ReadInt32();
				case Tag.Long:
					return reader.ReadInt64();
				case Tag.Double:
					return reader.ReadDouble();
				case Tag.Float:
					return reader.ReadSingle();
				case Tag.String:
					return reader.ReadString();
				case Tag.Data:
					return ReadData(reader);
				case Tag.Fix64:
					return Fix64.FromRaw(reader.ReadInt64());
				case Tag.IntArray:
				{
					var array = new int[reader.ReadInt32()];
					for (int i = 0; i < array.Length; i++)
					{
						array[i] = reader.ReadInt32();
					}
					return array;
				}
				case Tag.LongArray:
				{
					var array = new long[reader.ReadInt32()];
					for (int i = 0; i < array.Length; i++)
					{
						array[i] = reader.ReadInt64();
					}
					return array;
				}
				case Tag.StringArray:
				{
					var array = new string[reader.ReadInt32()];
					for (int i = 0; i < array.Length; i++)
					{
						bool notNull = reader.ReadBoolean();
						string s = reader.ReadString();
						array[i] = notNull ? s : null;
					}
					return array;
				}
				case Tag.DataArray:
				{
					var array = new DData[reader.ReadInt32()];
					for (int i = 0; i < array.Length; i++)
					{
						array[i] = (DData)ReadValue(reader);
					}
					return array;
				}
				case Tag.List:
				{
					int kind = reader.ReadInt32();
					// Rebuilds the list type from the kind code; elements are added through the
					// non-generic IList.Add, so their tags must match that element type.
					IList list = kind switch
					{
						1 => new List<int>(),
						2 => new List<long>(),
						3 => new List<string>(),
						4 => new List<DData>(),
						_ => new List<object>(),
					};
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						list.Add(ReadValue(reader));
					}
					return list;
				}
				default:
					// An unknown tag throws here, and a truncated buffer makes BinaryReader throw
					// EndOfStreamException.
					throw new InvalidDataException($"bad DData tag {tag}");
			}
		}

		#endregion

		#region json

		/// <summary>
		/// The JSON text stored as a Redis value.
		/// </summary>
		public string ToRedis() => ToJson();

		public override string ToString() => ToJson();

		public string ToJson() => ToJsonValue(this);

		/// <summary>
		/// The JSON text of any value a DData holds, e.g. one Redis hash field.
		/// </summary>
		public static string ToJsonValue(object value)
		{
			using var stream = new MemoryStream();
			// Relaxed escaping leaves non-ASCII text, such as Chinese names, unescaped in the
			// stored JSON.
			using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			{
				WriteJson(writer, value);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		public static object RestoreJsonValue(string json)
		{
			using var document = JsonDocument.Parse(json);
			return ReadJson(document.RootElement);
		}

		private static void WriteJson(Utf8JsonWriter writer, object value)
		{
			switch (value)
			{
				case null:
					writer.WriteNullValue();
					break;
				case bool b:
					writer.WriteBooleanValue(b);
					break;
				case string s:
					writer.WriteStringValue(s);
					break;
				// All integer kinds, enums included, are written as JSON numbers through Int64; a
				// ulong above long.MaxValue throws OverflowException.
				case int or long or short or byte or uint or ulong or Enum:
					writer.WriteNumberValue(System.Convert.ToInt64(value));
					break;
				case double d:
					writer.WriteNumberValue(d);
					break;
				case float f:
					writer.WriteNumberValue(f);
					break;
				case Fix64 fix:
					// Written as a double, so its raw value is lost; ReadJson returns it as a long
					// or a double, never as a Fix64.
					writer.WriteNumberValue((double)fix);
					break;
				case DData data:
					writer.WriteStartObject();
					foreach (var kv in data.map)
					{
						writer.WritePropertyName(kv.Key);
						WriteJson(writer, kv.Value);
					}
					writer.WriteEndObject();
					break;
				// Must stay after the string and DData cases, since both are enumerable and would
				// otherwise be written as arrays.
				case IEnumerable items:
					writer.WriteStartArray();
					foreach (object item in items)
					{
						WriteJson(writer, item);
					}
					writer.WriteEndArray();
					break;
				default:
					writer.WriteStringValue(value.ToString());
					break;
			}
		}

		/// <summary>
		/// Gives null when the top-level JSON is not an object, for example "[1,2]" or "5".
		/// </summary>
		public static DData RestoreJson(string json) => RestoreJsonValue(json) as DData;

		private static object ReadJson(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
				{
					var data = new DData();
					foreach (var property in element.EnumerateObject())
					{
						data.map[property.Name] = ReadJson(property.Value);
					}
					return data;
				}
				case JsonValueKind.Array:
				{
					// Typing follows the elements: [1,2] becomes a List<long> and ["a"] a
					// List<string>. Mixed arrays such as [1,2.5], and empty ones, stay as
					// List<object>.
					var items = element.EnumerateArray().Select(ReadJson).ToList();
					// Arrays of one kind come back as typed lists.
					if (items.Count > 0 && items.All(i => i is long))
					{
						return items.Cast<long>().ToList();
					}
					if (items.Count > 0 && items.All(i => i is string))
					{
						return items.Cast<string>().ToList();
					}
					if (items.Count > 0 && items.All(i => i is DData))
					{
						return items.Cast<DData>().ToList();
					}
					return items;
				}
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					// Whole numbers that fit in a long come back as long, others as double, e.g.
					// 2.5. An int written as JSON therefore reads back as a long.
					return element.TryGetInt64(out long l) ? (object)l : element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		/// <summary>
		/// Reads a URL-encoded form such as "a=1&amp;b=x%26y", each key and value decoded after the
		/// split; every value is a string.
		/// </summary>
		public static DData RestoreHttpParam(string query, Encoding encoding)
		{
			var data = new DData();
			// Empty pieces, as in "a=1&&b=2", are skipped. The split happens before decoding, so
			// an encoded %26 stays inside its value. A repeated key keeps its last value.
			foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				if (eq < 0)
				{
					data.map[System.Web.HttpUtility.UrlDecode(pair, encoding)] = "";
				}
				else
				{
					// Splits at the first '=', so "a=b=c" maps a to "b=c"; a piece with no '='
					// maps its key to "" instead.
					data.map[System.Web.HttpUtility.UrlDecode(pair.Substring(0, eq), encoding)] = System.Web.HttpUtility.UrlDecode(pair.Substring(eq + 1), encoding);
				}
			}
			return data;
		}

		#endregion
	}

	public static class Serializer
	{
		public static readonly JsonTextSerializer JsonText = new JsonTextSerializer();
	}

	public class JsonTextSerializer
	{
		/// <summary>
		/// A DData goes through its own JSON writer, so nested DData are written as objects; any
		/// other value uses System.Text.Json's default serialization.
		/// </summary>
		public string Serialize(object value) => value is DData data ? data.ToJson() : JsonSerializer.Serialize(value);
	}
}
