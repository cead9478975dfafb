namespace ETModel
{
	/// <summary>
	/// An array of ids; Array is null once released.
	/// </summary>
	public class LongArray
	{
		public long[] Array { get; private set; }

		public LongArray(long[] array)
		{
			Array = array;
		}

		public int Length => Array?.Length ?? 0;

		public long this[int index]
		{
			get => Array[index];
			set => Array[index] = value;
		}

		public void Release()
		{
			Array = null;
		}
	}
}
