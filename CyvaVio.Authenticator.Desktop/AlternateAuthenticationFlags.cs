/*
 * Bit flags for an alternate authentication; NoTimeoutBehavior is its only option beyond None.
 */
using System;

namespace CyvaVio.Authenticator.Desktop
{
    [Flags]
    public enum AlternateAuthenticationFlags
    {
        None = 0,
        NoTimeoutBehavior = 1
    }
}
