/*
 * Environments that Manager.GetEnvironmentViaUrl tells apart by URL host, with Unknown otherwise.
 */
namespace CyvaVio.Authenticator.Desktop
{
    public enum EnvironmentEnum
    {
        Ci,
        Demo,
        Qed,
        Prod,
        Unknown
    }
}
