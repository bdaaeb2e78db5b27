/*
 * Validates the bundle and launch reason, returns null for trial configurations, applies the
 * no-timeout option to the passed bundle, then starts a Manager with the reason and returns it as
 * the lifetime object.
 */
using System;

namespace CyvaVio.Authenticator.Desktop
{
    public class AlternateAuthenticationInstance
	{
		public static IAlternateAuthenticationLifetime LaunchAlternateAuthentication(ConfigurationBundle configurationBundle, AlternateAuthenticationFlags options, LaunchReason launchReason)
		{
			if(configurationBundle == null)
			{
				throw new ArgumentNullException(nameof(configurationBundle));
			}

			// Initial login, no-activity, forced-login and logout reasons are rejected with
			// ArgumentOutOfRangeException; any other reason goes on.
			if (launchReason == LaunchReason.InitialLogin || launchReason == LaunchReason.NoActivity || launchReason == LaunchReason.ForceLogin || launchReason == LaunchReason.Logout)
			{
				throw new ArgumentOutOfRangeException(nameof(launchReason));
			}

			// Trial version does not permit alternate authentication
			if(configurationBundle.IsTrial)
			{
				return null;
			}

			if (options.HasFlag(AlternateAuthenticationFlags.NoTimeoutBehavior))
			{
				configurationBundle.SuppressTimeout = true;
			}

			Manager manager = new Manager(configurationBundle);
			manager.Run(launchReason);
			return manager;
		}
	}
}
