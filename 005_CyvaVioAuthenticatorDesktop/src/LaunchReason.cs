using System;

namespace CyvaVio.Authenticator.Desktop
{
    /// <summary>
    /// Why the sign-in is shown; sent to the sign-in page as its launchReason.
    /// </summary>
    public enum LaunchReason
    {
        InitialLogin,
        NoActivity,
        ForceLogin,
        Logout,
        AlternateAuthentication
    }

    [Flags]
    public enum AlternateAuthenticationFlags
    {
        None = 0,
        NoTimeoutBehavior = 1
    }

    /// <summary>
    /// The running authentication that LaunchAlternateAuthentication returns.
    /// </summary>
    public interface IAlternateAuthenticationLifetime
    {
    }

    public enum EnvironmentEnum
    {
        Ci,
        Demo,
        Qed,
        Prod,
        Unknown
    }

    internal enum DialogStatus
    {
        NotStarted,
        PendingAuthentication,
        PendingAuthenticationVO,
        AuthenticationSuccessful,
        AuthenticationError,
        SignedOut,
        SignedOutInactivity,
        OfflineLogin
    }
}
