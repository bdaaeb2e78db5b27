using System;

namespace CyvaVio.Authenticator.Desktop.Exceptions
{
    /// <summary>
    /// A call to the security service or its identity provider that failed.
    /// </summary>
    [Serializable]
    public class SecurityServiceException : Exception
    {
        public SecurityServiceException(string message) : base(message) { }

        public SecurityServiceException(string message, Exception inner) : base(message, inner) { }
    }
}
