namespace ETModel
{
	/// <summary>
	/// One push notice: Id is its push type. Hour: sent by the hourly scan to roles whose due time
	/// (hash push_noti:{Id}) has come. Otherwise sent daily to the roles in that hash at OtherTime
	/// (seconds from the day start) or else at each of Hours, on DaysOfWeek (1 Monday .. 7 Sunday;
	/// none: every day).
	/// </summary>
	public class PushNotificationTextConfig : IConfig
	{
		public string Title => QueryString("Title");

		public string Content => QueryString("Content");

		public bool Hour => QueryBoolean("Hour");

		public int[] Hours => QueryIntArrayS("Hours");

		public int OtherTime => QueryInt("OtherTime");

		public int[] DaysOfWeek => QueryIntArrayS("DaysOfWeek");
	}

	[ConfigAttribute(-2147483392)]
	public class PushNotificationTextConfigCategory : ACategory<PushNotificationTextConfig>
	{
		public static PushNotificationTextConfigCategory Instance;

		public override Type ConfigType => typeof(PushNotificationTextConfig);

		public override string ConfigFile => "PushNotificationTextConfig";

		public override void EndInit()
		{
			base.EndInit();
			Instance = this;
		}
	}
}
