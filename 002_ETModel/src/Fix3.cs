/*
 * Three-component vector of Fix64 values with Unity-style members: named direction constants, an
 * indexer, lengths, normalization, arithmetic, cross and dot products, projection, interpolation
 * and byte serialization. Component math goes through Fix64's operators and functions, including
 * the mixed int, long, float and double operands. UnityEngine Vector2 and Vector3 come in through
 * implicit conversions and mixed operators, and go back out through properties that read each
 * component's flt_value. The members ending in 2 (magnitude2, sqrMagnitude2, Distance2) use only x
 * and y, treating the vector as planar. Serialize and Deserialize write and read x, y, z in that
 * order through a shared ref offset.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// 定点数向量3维
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct Fix3
{
    /// <summary>
    /// Built with the three-int New overload; left, back and down are the negations of right,
    /// forward and up.
    /// </summary>
    public static Fix3 one = New(1, 1, 1);
    public static Fix3 up = New(0, 1, 0);
    public static Fix3 right = New(1, 0, 0);
    public static Fix3 forward = New(0, 0, 1);
    public static Fix3 zero = New(0, 0, 0);
    public static Fix3 left = New(-1, 0, 0);
    public static Fix3 back = New(0, 0, -1);
    public static Fix3 down = New(0, -1, 0);

    /// <summary>
    /// Stored in declaration order under sequential layout, which sizeInBytes and Serialize mirror
    /// with three Fix64 values.
    /// </summary>
    public Fix64 x;
    public Fix64 y;
    public Fix64 z;
    /// <summary>
    /// Maps 0, 1 and 2 to x, y and z; any other index, negative ones included, throws a plain
    /// Exception. Setting through a copy, such as a Fix3 returned by a property, changes only that
    /// copy.
    /// </summary>
    public Fix64 this[int index]
    {
        get
        {
            switch (index)
            {
                case 0:
                    return x;
                case 1:
                    return y;
                case 2:
                    return z;
                default:
                    throw new Exception("invalid index!");
            }
        }
        set
        {
            switch (index)
            {
                case 0:
                    x = value;
                    break;
                case 1:
                    y = value;
                    break;
                case 2:
                    z = value;
                    break;
                default:
                    throw new Exception("invalid index!");
            }
        }
    }

    /// <summary>
    /// Square root of sqrMagnitude; for example (3, 4, 12) gives sqrt(9 + 16 + 144) = 13.
    /// </summary>
    public Fix64 magnitude
    {
        get
        {
            return Fix64.Sqrt(this.sqrMagnitude);
        }
    }
    public Fix64 sqrMagnitude
    {
        get
        {
            return this.x * this.x + this.y * this.y + this.z * this.z;
        }
    }

    /// <summary>
    /// Planar length that leaves out z: for (3, 4, 12) it is sqrt(9 + 16) = 5, not 13.
    /// </summary>
    public Fix64 magnitude2
    {
        get
        {
            return Fix64.Sqrt(this.sqrMagnitude2);
        }
    }
    public Fix64 sqrMagnitude2
    {
        get
        {
            return this.x * this.x + this.y * this.y;
        }
    }

    /// <summary>
    /// Multiplies every component by Fix64.unit divided by magnitude, so there is one division
    /// instead of three; (3, 0, 4) has magnitude 5 and becomes (0.6, 0, 0.8). For the zero vector
    /// the divisor is zero, so the outcome is whatever Fix64 division does then.
    /// </summary>
    public Fix3 normalized
    {
        get
        {
            Fix64 inverseValue = Fix64.unit / this.magnitude;
            return New(
                this.x * inverseValue,
                this.y * inverseValue,
                this.z * inverseValue);
        }
    }

    /// <summary>
    /// Drops z and converts x and y through flt_value.
    /// </summary>
    public UnityEngine.Vector2 Vector2
    {
        get
        {
            return new UnityEngine.Vector2(this.x.flt_value, this.y.flt_value);
        }
    }

    public UnityEngine.Vector3 Vector3
    {
        get
        {
            return new UnityEngine.Vector3(this.x.flt_value, this.y.flt_value, this.z.flt_value);
        }
    }

    /// <summary>
    /// A Vector2 converts with z set to zero through the two-float New.
    /// </summary>
    public static implicit operator Fix3(UnityEngine.Vector2 value)
    {
        return New(value.x, value.y);
    }
    public static implicit operator Fix3(UnityEngine.Vector3 value)
    {
        return New(value.x, value.y, value.z);
    }
    /// <summary>
    /// Byte size of the three components, matching the three Fix64 writes in Serialize.
    /// </summary>
    public static int sizeInBytes
    {
        get
        {
            return Fix64.sizeInBytes * 3;
        }
    }
    public override string ToString()
    {
        return string.Format("x:{0},y:{1},z:{2}", x, y, z);
    }

    /// <summary>
    /// The two-argument overloads set z to Fix64.zero, the planar form used for Vector2 input.
    /// </summary>
    public static Fix3 New(double x, double y)
    {
        Fix3 fix3;
        fix3.x = Fix64.New(x);
        fix3.y = Fix64.New(y);
        fix3.z = Fix64.zero;
        return fix3;
    }
    public static Fix3 New(float x, float y)
    {
        Fix3 fix3;
        fix3.x = Fix64.New(x);
        fix3.y = Fix64.New(y);
        fix3.z = Fix64.zero;
        return fix3;
    }
    public static Fix3 New(int x, int y)
    {
        Fix3 fix3;
        fix3.x = Fix64.New(x);
        fix3.y = Fix64.New(y);
        fix3.z = Fix64.zero;
        return fix3;
    }
    public static Fix3 New(long x, long y)
    {
        Fix3 fix3;
        fix3.x = Fix64.New(x);
        fix3.y = Fix64.New(y);
        fix3.z = Fix64.zero;
        return fix3;
    }
    public static Fix3 New(Fix64 x, Fix64 y)
    {
        Fix3 fix3;
        fix3.x = x;
        fix3.y = y;
        fix3.z = Fix64.zero;
        return fix3;
    }

    public static Fix3 New(double x, double y, double z)
    {
        Fix3 fix3;
        fix3.x = Fix64.New(x);
        fix3.y = Fix64.New(y);
        fix3.z = Fix64.New(z);
        return fix3;
    }
    public static Fix3 New(float x, float y, float z)
    {
        Fix3 fix3;
        fix3.x = Fix64.New(x);
        fix3.y = Fix64.New(y);
        fix3.z = Fix64.New(z);
        return fix3;
    }
    public static Fix3 New(int x, int y, int z)
    {
        Fix3 fix3;
        fix3.x = Fix64.New(x);
        fix3.y = Fix64.New(y);
        fix3.z = Fix64.New(z);
        return fix3;
    }
    public static Fix3 New(long x, long y, long z)
    {
        Fix3 fix3;
        fix3.x = Fix64.New(x);
        fix3.y = Fix64.New(y);
        fix3.z = Fix64.New(z);
        return fix3;
    }
    public static Fix3 New(Fix64 x, Fix64 y, Fix64 z)
    {
        Fix3 fix3;
        fix3.x = x;
        fix3.y = y;
        fix3.z = z;
        return fix3;
    }

    /// <summary>
    /// vec is a by-value copy, so negating its fields in place leaves the caller's vector
    /// unchanged.
    /// </summary>
    public static Fix3 operator -(Fix3 vec)
    {
        vec.x = -vec.x;
        vec.y = -vec.y;
        vec.z = -vec.z;
        return vec;
    }
    public static Fix3 operator +(Fix3 lhs, Fix3 rhs)
    {
        return New(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
    }
    public static Fix3 operator -(Fix3 lhs, Fix3 rhs)
    {
        return New(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z);
    }

    public static Fix3 operator *(Fix3 lhs, Fix64 rhs)
    {
        return New(lhs.x * rhs, lhs.y * rhs, lhs.z * rhs);
    }
    public static Fix3 operator *(Fix64 lhs, Fix3 rhs)
    {
        return New(lhs * rhs.x, lhs * rhs.y, lhs * rhs.z);
    }
    /// <summary>
    /// Computes Fix64.unit / rhs once and multiplies each component by it; a zero rhs meets Fix64
    /// division by zero before any component is touched.
    /// </summary>
    public static Fix3 operator /(Fix3 lhs, Fix64 rhs)
    {
        Fix64 inverseValue = Fix64.unit / rhs;
        return New(lhs.x * inverseValue, lhs.y * inverseValue, lhs.z * inverseValue);
    }

    /// <summary>
    /// Exact component-wise equality through Fix64 ==, with no tolerance.
    /// </summary>
    public static bool operator ==(Fix3 lhs, Fix3 rhs)
    {
        return lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;
    }
    public static bool operator !=(Fix3 lhs, Fix3 rhs)
    {
        return !(lhs == rhs);
    }

    /************** Vector2 **************/
    public static Fix3 operator +(Fix3 lhs, UnityEngine.Vector2 rhs)
    {
        // lhs keeps its own z because a Vector2 has none; each sum mixes a Fix64 and a float
        // through Fix64's operators.
        return New(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z);
    }
    public static Fix3 operator -(Fix3 lhs, UnityEngine.Vector2 rhs)
    {
        return New(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z);
    }
    public static bool operator ==(Fix3 lhs, UnityEngine.Vector2 rhs)
    {
        // Only x and y are compared, so a Fix3 with any z counts as equal to a Vector2 whose x and
        // y match.
        return lhs.x == rhs.x && lhs.y == rhs.y;
    }
    public static bool operator !=(Fix3 lhs, UnityEngine.Vector2 rhs)
    {
        return !(lhs == rhs);
    }

    public static Fix3 operator +(UnityEngine.Vector2 lhs, Fix3 rhs)
    {
        return New(lhs.x + rhs.x, lhs.y + rhs.y, rhs.z);
    }
    public static Fix3 operator -(UnityEngine.Vector2 lhs, Fix3 rhs)
    {
        return New(lhs.x - rhs.x.flt_value, lhs.y - rhs.y.flt_value);
    }
    public static bool operator ==(UnityEngine.Vector2 lhs, Fix3 rhs)
    {
        return lhs.x == rhs.x && lhs.y == rhs.y;
    }
    public static bool operator !=(UnityEngine.Vector2 lhs, Fix3 rhs)
    {
        return !(lhs == rhs);
    }

    /************** Vector3 **************/
    public static Fix3 operator +(Fix3 lhs, UnityEngine.Vector3 rhs)
    {
        return New(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
    }
    public static Fix3 operator -(Fix3 lhs, UnityEngine.Vector3 rhs)
    {
        return New(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z);
    }
    public static bool operator ==(Fix3 lhs, UnityEngine.Vector3 rhs)
    {
        return lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;
    }
    public static bool operator !=(Fix3 lhs, UnityEngine.Vector3 rhs)
    {
        return !(lhs == rhs);
    }

    public static Fix3 operator +(UnityEngine.Vector3 lhs, Fix3 rhs)
    {
        return New(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
    }
    public static Fix3 operator -(UnityEngine.Vector3 lhs, Fix3 rhs)
    {
        return New(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z);
    }
    public static bool operator ==(UnityEngine.Vector3 lhs, Fix3 rhs)
    {
        return lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;
    }
    public static bool operator !=(UnityEngine.Vector3 lhs, Fix3 rhs)
    {
        return !(lhs == rhs);
    }

    /// <summary>
    /// Scaling by int, long, float or double applies the matching Fix64 operator to each component,
    /// so results follow Fix64's handling of that operand type.
    /// </summary>
    public static Fix3 operator *(Fix3 lhs, int rhs)
    {
        return New(lhs.x * rhs, lhs.y * rhs, lhs.z * rhs);
    }
    public static Fix3 operator *(int lhs, Fix3 rhs)
    {
        return New(lhs * rhs.x, lhs * rhs.y, lhs * rhs.z);
    }
    public static Fix3 operator /(Fix3 lhs, int rhs)
    {
        return New(lhs.x / rhs, lhs.y / rhs, lhs.z / rhs);
    }

    public static Fix3 operator *(Fix3 lhs, long rhs)
    {
        return New(lhs.x * rhs, lhs.y * rhs, lhs.z * rhs);
    }
    public static Fix3 operator *(long lhs, Fix3 rhs)
    {
        return New(lhs * rhs.x, lhs * rhs.y, lhs * rhs.z);
    }
    public static Fix3 operator /(Fix3 lhs, long rhs)
    {
        return New(lhs.x / rhs, lhs.y / rhs, lhs.z / rhs);
    }

    //////// float convert
    public static Fix3 operator *(Fix3 lhs, float rhs)
    {
        return New(lhs.x * rhs, lhs.y * rhs, lhs.z * rhs);
    }
    public static Fix3 operator *(float lhs, Fix3 rhs)
    {
        return New(lhs * rhs.x, lhs * rhs.y, lhs * rhs.z);
    }
    public static Fix3 operator /(Fix3 lhs, float rhs)
    {
        return New(lhs.x / rhs, lhs.y / rhs, lhs.z / rhs);
    }

    public static Fix3 operator *(Fix3 lhs, double rhs)
    {
        return New(lhs.x * rhs, lhs.y * rhs, lhs.z * rhs);
    }
    public static Fix3 operator *(double lhs, Fix3 rhs)
    {
        return New(lhs * rhs.x, lhs * rhs.y, lhs * rhs.z);
    }
    public static Fix3 operator /(Fix3 lhs, double rhs)
    {
        return New(lhs.x / rhs, lhs.y / rhs, lhs.z / rhs);
    }
    //////// float convert

    public static Fix3 Cross(Fix3 lhs, Fix3 rhs)
    {
        // Right-handed component formula: Cross(right, up) gives (0*0 - 0*1, 0*0 - 1*0, 1*1 - 0*0)
        // = (0, 0, 1), which is forward.
        return New(
            lhs.y * rhs.z - lhs.z * rhs.y,
            lhs.z * rhs.x - lhs.x * rhs.z,
            lhs.x * rhs.y - lhs.y * rhs.x);
    }
    public static Fix3 Project(Fix3 vec, Fix3 dir)
    {
        // Dot(vec, dir) * dir is the true projection only when dir has length 1; with vec (2, 3,
        // 0) and dir (2, 0, 0) the dot is 4 and the result is (8, 0, 0), scaled by the squared
        // length of dir.
        return Fix3.Dot(vec, dir) * dir;
    }
    public static Fix64 Distance(Fix3 src, Fix3 dst)
    {
        return (dst - src).magnitude;
    }
    public static Fix64 Distance2(Fix3 src, Fix3 dst)
    {
        // Planar distance through magnitude2, ignoring z: from (0, 0, 0) to (3, 4, 9) it gives 5.
        return (dst - src).magnitude2;
    }

    public static Fix64 Dot(Fix3 lhs, Fix3 rhs)
    {
        return (lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z);
    }

    public static Fix3 Lerp(Fix3 from, Fix3 to, Fix64 t)
    {
        Fix3 val;
        // Each axis is interpolated independently with the same t; any clamping of t is left to
        // Fix64.Lerp.
        val.x = Fix64.Lerp(from.x, to.x, t);
        val.y = Fix64.Lerp(from.y, to.y, t);
        val.z = Fix64.Lerp(from.z, to.z, t);
        return val;
    }

    public static Fix3 Max(Fix3 lhs, Fix3 rhs)
    {
        // Chosen per axis, so the result can mix both inputs: Max((1, 5, 0), (3, 2, 0)) is (3, 5,
        // 0).
        return New(
            lhs.x > rhs.x ? lhs.x : rhs.x,
            lhs.y > rhs.y ? lhs.y : rhs.y,
            lhs.z > rhs.z ? lhs.z : rhs.z);
    }
    public static Fix3 Min(Fix3 lhs, Fix3 rhs)
    {
        return New(
            lhs.x < rhs.x ? lhs.x : rhs.x,
            lhs.y < rhs.y ? lhs.y : rhs.y,
            lhs.z < rhs.z ? lhs.z : rhs.z);
    }

    public static Fix64 Magnitude(Fix3 vec)
    {
        return vec.magnitude;
    }
    public static Fix64 SqrMagnitude(Fix3 vec)
    {
        return vec.sqrMagnitude;
    }
    public static Fix3 Normalize(Fix3 vec)
    {
        return vec.normalized;
    }

    public static void Serialize(Fix3 vec, byte[] buf, ref int offset)
    {
        // Writes x, y and z in this order, each call advancing offset; buf needs room for three
        // Fix64 values from the starting offset.
        Fix64.Serialize(vec.x, buf, ref offset);
        Fix64.Serialize(vec.y, buf, ref offset);
        Fix64.Serialize(vec.z, buf, ref offset);
    }
    public static Fix3 Deserialize(byte[] buf, ref int offset)
    {
        Fix3 vec;
        // Reads in the same x, y, z order as Serialize and leaves offset just past the vector, so
        // the next value can be read from there.
        vec.x = Fix64.Deserialize(buf, ref offset);
        vec.y = Fix64.Deserialize(buf, ref offset);
        vec.z = Fix64.Deserialize(buf, ref offset);
        return vec;
    }

    public override bool Equals(object other)
    {
        // Anything that is not a boxed Fix3 returns false, including null or a boxed Vector3, even
        // though == accepts a Vector3 operand.
        if (!(other is Fix3))
        {
            return false;
        }
        Fix3 rhs = (Fix3)other;
        return this == rhs;
    }

    public override int GetHashCode()
    {
        // Sums the raw internal values of the three components, so equal vectors hash alike, and
        // permutations such as (1, 0, 0) and (0, 1, 0) share a hash.
        return (this.x.internal_value + this.y.internal_value + this.z.internal_value).GetHashCode();
    }
}
