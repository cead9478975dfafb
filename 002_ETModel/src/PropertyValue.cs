/*
 * Holds a Fix64 and reports each assignment to its listeners. Create fills an instance taken from
 * the pool with a fresh id. Listeners join or leave only through the IValueChangeSource interface.
 */
namespace ETModel
{
	public interface IValueChangeListener
	{
		void OnValueChanged(object sender);
	}

	public interface IValueChangeSource
	{
		void AddValueChangeListener(IValueChangeListener listener);

		void RemoveValueChangeListener(IValueChangeListener listener);
	}

	/// <summary>
	/// A pooled Fix64 with an id of its own; setting Value tells its listeners.
	/// </summary>
	public class PropertyValue : Pool<PropertyValue>, IValueChangeSource
	{
		private readonly List<IValueChangeListener> listeners = new List<IValueChangeListener>();
		private Fix64 value;

		public long IID { get; private set; }

		public Fix64 Value
		{
			get => value;
			set
			{
				this.value = value;
				// Loops over a copy, so a listener may add or remove listeners during the call;
				// listeners run even when the new value equals the old.
				foreach (var listener in listeners.ToArray())
				{
					listener.OnValueChanged(this);
				}
			}
		}

		public static PropertyValue Create(Fix64 value, bool reset)
		{
			var pv = Take(reset);
			pv.IID = IdGenerater.GenerateId();
			// Writes the field, not Value, so creation notifies no one.
			pv.value = value;
			return pv;
		}

		void IValueChangeSource.AddValueChangeListener(IValueChangeListener listener) => listeners.Add(listener);

		void IValueChangeSource.RemoveValueChangeListener(IValueChangeListener listener) => listeners.Remove(listener);

		protected override void OnReset()
		{
			listeners.Clear();
			value = Fix64.zero;
		}
	}
}
