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
}
