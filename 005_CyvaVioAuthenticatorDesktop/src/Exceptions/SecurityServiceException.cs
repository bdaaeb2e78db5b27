using System;
using System.Net;

namespace CyvaVio.Authenticator.Desktop.Exceptions
{
    /// <summary>
    /// A call to the security service or its identity provider that failed.
    /// </summary>
    [Serializable]
    public class SecurityServiceException : Exception
    {
        public HttpStatusCode StatusCode { get; }

        public SecurityServiceException(string message, HttpStatusCode statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public SecurityServiceException(string message, Exception inner) : base(message, inner) { }
    }
}
