namespace ETModel
{
	public static class BitsHelper
	{
		/// <summary>
		/// Whether bit index (from 0) of bits is set.
		/// </summary>
		public static bool CheckBit(long bits, int index)
		{
			return (bits & (1L << index)) != 0;
		}
	}

	public static class ListHelper
	{
		public static bool Contains<T>(T[] array, T value)
		{
			return Array.IndexOf(array, value) >= 0;
		}
	}

	public static class SortHelper
	{
		/// <summary>
		/// Sorts the list in place by the key each item gives, ascending or descending.
		/// </summary>
		public static void SortQ<T>(this List<T> list, Func<T, ulong> key, bool ascending)
		{
			list.Sort((a, b) => ascending ? key(a).CompareTo(key(b)) : key(b).CompareTo(key(a)));
		}

		/// <summary>
		/// Writes value into bits [start, start + bits) of sortValue; reverse writes the bits'
		/// maximum minus value, so a greater value sorts first.
		/// </summary>
		public static void SetSortValueBits(ref ulong sortValue, int start, int bits, int value, bool reverse = false)
		{
			ulong mask = bits >= 64 ? ulong.MaxValue : (1UL << bits) - 1;
			ulong v = (ulong)value & mask;
			if (reverse)
			{
				v = mask - v;
			}
			sortValue = (sortValue & ~(mask << start)) | (v << start);
		}

		public static void SetSortValueBits(ref ulong sortValue, int bit, bool flag)
		{
			SetSortValueBits(ref sortValue, bit, 1, flag ? 1 : 0);
		}
	}
}
