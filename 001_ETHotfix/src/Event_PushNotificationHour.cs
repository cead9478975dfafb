/*
 * On each Hourly event, and only when the app type is Robot, runs the hourly scheduled push pass.
 */
using ETModel;

namespace ETHotfix
{
	[Event("Hourly")]
	public class Event_PushNotificationHour : AEvent<long, int>
	{
		public override void Run(long now, int hour)
		{
			if (AppTypeHelper.Is(App.AppType, AppType.Robot))
			{
				PushNotificationSystem.OnHourEvent(SingleComponent<PushNotificationComponent>.Instance);
			}
		}
	}
}
