/*
 * Declares the category for WelcomeBackChargedConfig rows loaded from
 * "Theme/WelcomeBackChargedConfig" and publishes it as Instance after base EndInit.
 */
using System;
using ETModel;

namespace ETHotfix
{
    [ConfigAttribute(-1073741568)]
	public class WelcomeBackChargedConfigCategory : ThemeConfigCategory
	{
	    public static WelcomeBackChargedConfigCategory Instance;
		public override Type ConfigType { get { return typeof(WelcomeBackChargedConfig); } }
		public override string ConfigFile { get { return "Theme/WelcomeBackChargedConfig"; } }
		public override void EndInit()
		{
			base.EndInit();
			// Instance is assigned only once base.EndInit has returned.
			Instance = this;
		 }
    }
}
