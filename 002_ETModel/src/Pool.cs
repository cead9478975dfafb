namespace ETModel
{
	/// <summary>
	/// A pooled object: Take hands out a kept instance or a new one, Dispose puts it back.
	/// </summary>
	public abstract class Pool<T> where T : Pool<T>, new()
	{
		private static readonly Stack<T> pool = new Stack<T>();

		public bool IsInPool { get; private set; }

		public static T Take(bool reset)
		{
			T t = pool.Count > 0 ? pool.Pop() : new T();
			t.IsInPool = false;
			if (reset)
			{
				t.OnReset();
			}
			return t;
		}

		protected virtual void OnReset()
		{
		}

		public virtual void Dispose()
		{
			if (IsInPool)
			{
				return;
			}
			IsInPool = true;
			OnReset();
			pool.Push((T)this);
		}
	}

	/// <summary>
	/// An array handed out for one use; Dispose ends that use.
	/// </summary>
	public class ArrayX<T>
	{
		private readonly List<T> items;

		public ArrayX(IEnumerable<T> items)
		{
			this.items = new List<T>(items);
		}

		public int Count => items.Count;

		public T this[int index] => items[index];

		public void Dispose()
		{
			items.Clear();
		}
	}
}
