/*
 * States of the sign-in dialog: Manager picks the opening one from the launch reason, then sets
 * sign-in results.
 */
namespace CyvaVio.Authenticator.Desktop
{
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
