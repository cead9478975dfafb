namespace ETModel
{
	/// <summary>
	/// A mail being written: title, content, attachments ({id, num}, given for reason) and send
	/// time; MailComponentSystem.Post puts it in a role's mailbox.
	/// </summary>
	public class Mail
	{
		private readonly DData data;

		/// <summary>
		/// Whether Post logs the mail.
		/// </summary>
		public bool Logged { get; private set; }

		private Mail(string title, string content, object extra)
		{
			data = new DData("title", title, "content", content, "time", DateMgr.Game.Now);
			if (extra != null)
			{
				data.Set("extra", extra);
			}
		}

		/// <summary>
		/// The text of a localisation key for the client to show: the key, then each arg after a '|'.
		/// </summary>
		public static string Localize(string key, params object[] args)
		{
			return args.Length == 0 ? key : key + "|" + string.Join("|", args);
		}

		/// <summary>
		/// A mail to one role.
		/// </summary>
		public static class Personal
		{
			public static Mail Create(string title, string content, object extra = null) => new Mail(title, content, extra);
		}

		public Mail SetAttach(List<BonusInfo> attach, string reason, bool log = true) => SetAttach(attach.Select(b => BonusInfo.Export(b.ClassId, b.Amount)).ToArray(), reason, log);

		/// <summary>
		/// Attachments already as {id, num} records (BonusInfo.Export).
		/// </summary>
		public Mail SetAttach(DData[] attach, string reason, bool log = true)
		{
			data.Set("attach", attach.ToList());
			data.SetString("reason", reason);
			Logged = log;
			return this;
		}

		public enum eType
		{
			None,
		}

		public Mail SetType(eType type)
		{
			data.SetInt("type", (int)type);
			return this;
		}

		/// <summary>
		/// Marks the mail for the client to keep until read.
		/// </summary>
		public Mail SetImportant()
		{
			data.SetBoolean("important", true);
			return this;
		}

		public Mail SetSendTime(long time)
		{
			data.SetLong("time", time);
			return this;
		}

		public DData Export() => new DData(data);
	}

	/// <summary>
	/// A role's mailbox in Redis: the hash GetHashId(guid, box) holds each mail of the box under
	/// its version, the hash GetVersionHash(guid) the last version of each box ("m": personal).
	/// </summary>
	public class RedisMailBox
	{
		public static string GetHashId(string guid, string box) => RedisConst.GenerateKey(guid, "mail:" + box);

		public static string GetVersionHash(string guid) => RedisConst.GenerateKey(guid, "mailver");

		public RedisDB Redis => ETModel.Redis.USER;
	}

	/// <summary>
	/// The game server's mail service: MB, the mailbox store of its roles.
	/// </summary>
	public class MailComponent : SingleEntity<MailComponent>
	{
		public RedisMailBox MB { get; } = new RedisMailBox();
	}
}
