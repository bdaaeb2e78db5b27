namespace CyvaVio.Authenticator.Desktop
{
    /// <summary>
    /// The running authentication that LaunchAlternateAuthentication returns.
    /// </summary>
    public interface IAlternateAuthenticationLifetime
    {
    }
}
