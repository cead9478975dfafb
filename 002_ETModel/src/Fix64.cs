using System;
using System.Buffers.Binary;
using System.Globalization;

/// <summary>
/// Deterministic fixed-point number, Q31.32: internal_value is the value times 2^32. Arithmetic
/// works on the raw value only (128-bit intermediates for * and /, truncating), so every machine
/// gets the same bits. Numbers convert in implicitly (doubles and floats round to the nearest
/// raw value); going out to int or double needs a cast or int_value / db_value.
/// </summary>
public struct Fix64
{
	private const int FracBits = 32;
	private const long One = 1L << FracBits;

	public static readonly Fix64 zero = FromRaw(0);
	public static readonly Fix64 unit = FromRaw(One);
	public static readonly Fix64 one = FromRaw(One);
	public static readonly Fix64 hundred = New(100);
	/// <summary>
	/// Serialize and Deserialize move offset by exactly this many bytes.
	/// </summary>
	public const int sizeInBytes = 8;

	public long internal_value;

	public float flt_value => (float)db_value;
	public double db_value => internal_value / (double)One;
	/// <summary>
	/// Truncates toward zero, like an (int) cast of the decimal value: 2.7 gives 2, -2.7 gives -2.
	/// </summary>
	public int int_value => (int)(internal_value / One);

	public static Fix64 FromRaw(long raw)
	{
		Fix64 fix;
		fix.internal_value = raw;
		return fix;
	}

	public static Fix64 New(double value)
	{
		return FromRaw((long)Math.Round(value * One));
	}
	public static Fix64 New(float value)
	{
		return New((double)value);
	}
	public static Fix64 New(int value)
	{
		return FromRaw((long)value << FracBits);
	}
	public static Fix64 New(long value)
	{
		return FromRaw(value << FracBits);
	}

	public static implicit operator Fix64(int value) => New(value);
	public static implicit operator Fix64(long value) => New(value);
	public static implicit operator Fix64(float value) => New(value);
	public static implicit operator Fix64(double value) => New(value);
	public static explicit operator int(Fix64 value) => value.int_value;
	public static explicit operator double(Fix64 value) => value.db_value;

	public static Fix64 operator -(Fix64 value) => FromRaw(-value.internal_value);
	public static Fix64 operator +(Fix64 lhs, Fix64 rhs) => FromRaw(lhs.internal_value + rhs.internal_value);
	public static Fix64 operator -(Fix64 lhs, Fix64 rhs) => FromRaw(lhs.internal_value - rhs.internal_value);
	public static Fix64 operator *(Fix64 lhs, Fix64 rhs)
	{
		return FromRaw((long)(((Int128)lhs.internal_value * rhs.internal_value) >> FracBits));
	}
	/// <summary>
	/// Truncates toward zero; a zero divisor throws DivideByZeroException.
	/// </summary>
	public static Fix64 operator /(Fix64 lhs, Fix64 rhs)
	{
		return FromRaw((long)(((Int128)lhs.internal_value << FracBits) / rhs.internal_value));
	}

	public static bool operator ==(Fix64 lhs, Fix64 rhs) => lhs.internal_value == rhs.internal_value;
	public static bool operator !=(Fix64 lhs, Fix64 rhs) => lhs.internal_value != rhs.internal_value;
	public static bool operator <(Fix64 lhs, Fix64 rhs) => lhs.internal_value < rhs.internal_value;
	public static bool operator >(Fix64 lhs, Fix64 rhs) => lhs.internal_value > rhs.internal_value;
	public static bool operator <=(Fix64 lhs, Fix64 rhs) => lhs.internal_value <= rhs.internal_value;
	public static bool operator >=(Fix64 lhs, Fix64 rhs) => lhs.internal_value >= rhs.internal_value;

	public static Fix64 Abs(Fix64 value) => value.internal_value < 0 ? -value : value;
	public static Fix64 Max(Fix64 lhs, Fix64 rhs) => lhs > rhs ? lhs : rhs;
	public static Fix64 Lerp(Fix64 from, Fix64 to, Fix64 t) => from + (to - from) * t;

	/// <summary>
	/// Integer square root of the raw value, rounded down. A negative value throws.
	/// </summary>
	public static Fix64 Sqrt(Fix64 value)
	{
		if (value.internal_value < 0)
		{
			throw new ArgumentOutOfRangeException(nameof(value), "sqrt of a negative Fix64");
		}
		UInt128 n = (UInt128)(ulong)value.internal_value << FracBits;
		UInt128 root = 0;
		UInt128 bit = (UInt128)1 << 126;
		while (bit > n)
		{
			bit >>= 2;
		}
		while (bit != 0)
		{
			if (n >= root + bit)
			{
				n -= root + bit;
				root = (root >> 1) + bit;
			}
			else
			{
				root >>= 1;
			}
			bit >>= 2;
		}
		return FromRaw((long)root);
	}

	/// <summary>
	/// Seconds to frame-timer time, which is in milliseconds despite the name, rounded to the
	/// nearest: 0.7 gives 700.
	/// </summary>
	public long MicroSec()
	{
		return (long)(((Int128)internal_value * 1000 + (One >> 1)) >> FracBits);
	}

	/// <summary>
	/// Writes internal_value as 8 little-endian bytes at offset and advances offset.
	/// </summary>
	public static void Serialize(Fix64 value, byte[] buf, ref int offset)
	{
		BinaryPrimitives.WriteInt64LittleEndian(buf.AsSpan(offset), value.internal_value);
		offset += sizeInBytes;
	}
	public static Fix64 Deserialize(byte[] buf, ref int offset)
	{
		Fix64 value = FromRaw(BinaryPrimitives.ReadInt64LittleEndian(buf.AsSpan(offset)));
		offset += sizeInBytes;
		return value;
	}

	/// <summary>
	/// At most digits decimals; with padZeros the trailing zeros are kept (1.5 → "1.5000"),
	/// otherwise dropped (1.5 → "1.5").
	/// </summary>
	public string Format(int digits, bool padZeros)
	{
		return db_value.ToString(padZeros ? "F" + digits : "0." + new string('#', digits), CultureInfo.InvariantCulture);
	}

	public override string ToString()
	{
		return db_value.ToString(CultureInfo.InvariantCulture);
	}

	public override bool Equals(object obj)
	{
		return obj is Fix64 other && other.internal_value == internal_value;
	}

	public override int GetHashCode()
	{
		return internal_value.GetHashCode();
	}
}
