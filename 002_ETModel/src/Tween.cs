namespace ETModel
{
	public delegate float TweenTime();

	public delegate ETTask<bool> TweenTimeInterval(ETCancellationToken token);

	/// <summary>
	/// A value change over Duration seconds of the clock given by TweenTime; each Update calls
	/// OnUpdate with the progress 0..1, and the tween completes at 1.
	/// </summary>
	public class Tween : Pool<Tween>
	{
		private TweenTime time;
		private float start = -1;

		public float Duration;

		public Action<float> OnUpdate;

		public bool IsCompleted { get; private set; }

		public Tween TweenTime(TweenTime time)
		{
			this.time = time;
			return this;
		}

		/// <summary>
		/// How to wait between updates; the owner calls Update each frame, so none is kept.
		/// </summary>
		public Tween TweenTimeInterval(TweenTimeInterval interval) => this;

		public void Update()
		{
			if (IsCompleted || time == null)
			{
				return;
			}
			float now = time();
			if (start < 0)
			{
				start = now;
			}
			float progress = Duration <= 0 ? 1 : Math.Min(1, (now - start) / Duration);
			OnUpdate?.Invoke(progress);
			IsCompleted = progress >= 1;
		}

		public void Kill()
		{
			IsCompleted = true;
		}

		protected override void OnReset()
		{
			time = null;
			start = -1;
			Duration = 0;
			OnUpdate = null;
			IsCompleted = false;
		}
	}
}
