// Stands in for Google's push service (Firebase Cloud Messaging), an outside server: it records each
// send it is asked for instead of delivering it to devices.
namespace ETModel
{
	public static class GooglePush
	{
		public class Message
		{
			public string[] Tokens;
			public string Title;
			public string Content;
		}

		/// <summary>
		/// Every send asked for, oldest first.
		/// </summary>
		public static readonly List<Message> Sent = new List<Message>();

		public static void Send(string[] tokens, string title, string content)
		{
			Sent.Add(new Message { Tokens = tokens, Title = title, Content = content });
		}
	}
}
