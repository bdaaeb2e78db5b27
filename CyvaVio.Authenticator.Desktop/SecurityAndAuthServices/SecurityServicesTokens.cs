/*
 * Data contract for a security-service reply. It carries a domain, a token value exposed as
 * JwtToken, a uds value and a message.
 */
using System.Runtime.Serialization;

namespace CyvaVio.Authenticator.Desktop.SecurityAndAuthServices
{
    [DataContract]
    public class SecurityServicesTokens
    {
        [DataMember(Name = "domain")]
        public string Domain { get; set; }

        [DataMember(Name = "tokenValue")]
        public string JwtToken { get; set; }

        [DataMember(Name = "uds")]
        public string UDSLongToken { get; set; }

        /// <summary>
        /// Message starts as a generic error text and keeps it unless a value is set.
        /// </summary>
        [DataMember(Name = "message")]
        public string Message { get; set; } = "Unknown Error!";
    }
}
