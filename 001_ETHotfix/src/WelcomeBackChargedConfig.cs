using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// A reward row of the welcome-back charge activity.
	/// </summary>
	public class WelcomeBackChargedConfig : ThemeConfig
	{
	}
}
