/*
 * Serializes and deserializes messages with protobuf-net's default runtime type model. ToBytes
 * goes through ToStream, and each FromBytes overload wraps a byte range in a MemoryStream for the
 * matching FromStream call.
 */
using ProtoBuf.Meta;

namespace ETModel
{
	public interface IMessagePacker
	{
		byte[] SerializeTo(object obj);

		void SerializeTo(object obj, MemoryStream stream);

		object DeserializeFrom(Type type, byte[] bytes, int index, int count);

		object DeserializeFrom(object instance, byte[] bytes, int index, int count);

		object DeserializeFrom(Type type, MemoryStream stream);

		object DeserializeFrom(object instance, MemoryStream stream);
	}

	/// <summary>
	/// protobuf-net over the [ProtoContract] message classes; the instance overloads merge into an
	/// existing object.
	/// </summary>
	public static class ProtobufHelper
	{
		public static byte[] ToBytes(object message)
		{
			using var stream = new MemoryStream();
			ToStream(message, stream);
			// ToArray copies the whole stream whatever its Position, so the array is exactly the
			// serialized message.
			return stream.ToArray();
		}

		public static void ToStream(object message, MemoryStream stream)
		{
			RuntimeTypeModel.Default.Serialize(stream, message);
		}

		public static object FromBytes(Type type, byte[] bytes, int index, int count)
		{
			// The stream covers only the given range, e.g. index 4 and count 10 read bytes 4
			// through 13.
			return FromStream(type, new MemoryStream(bytes, index, count));
		}

		public static object FromBytes(object instance, byte[] bytes, int index, int count)
		{
			return FromStream(instance, new MemoryStream(bytes, index, count));
		}

		public static object FromStream(Type type, MemoryStream stream)
		{
			return RuntimeTypeModel.Default.Deserialize(stream, null, type);
		}

		public static object FromStream(object instance, MemoryStream stream)
		{
			// The instance's runtime type picks the contract, and GetType throws when instance is
			// null.
			return RuntimeTypeModel.Default.Deserialize(stream, instance, instance.GetType());
		}
	}
}
