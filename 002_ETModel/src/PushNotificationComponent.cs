namespace ETModel
{
	/// <summary>
	/// Push notifications to the devices of roles. PN sends them (null: push is disabled); Timer
	/// sends the daily timed ones.
	/// </summary>
	public class PushNotificationComponent : SingleComponent<PushNotificationComponent>
	{
		public IPushNotification PN;

		public ChainTimer Timer;

		protected override void OnDisposed()
		{
			this.Timer?.Dispose();
			this.Timer = null;
			base.OnDisposed();
		}
	}

	/// <summary>
	/// A push service: sends a title and content to device tokens.
	/// </summary>
	public interface IPushNotification
	{
		void Push(string token, string title, string content);

		void Push(List<string> tokens, string title, string content);
	}

	/// <summary>
	/// The push of the default (None) channel: Google's push service, here its stand-in GooglePush.
	/// </summary>
	public class NonePushNotification : IPushNotification
	{
		public void Push(string token, string title, string content)
		{
			this.Push(new List<string> { token }, title, content);
		}

		public void Push(List<string> tokens, string title, string content)
		{
			// Roles without a token come as null entries (the token reads keep guid order).
			string[] to = tokens.Where(t => !string.IsNullOrEmpty(t)).ToArray();
			if (to.Length > 0)
			{
				GooglePush.Send(to, title, content);
			}
		}
	}
}
