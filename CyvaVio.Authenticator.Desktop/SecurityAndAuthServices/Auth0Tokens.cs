/*
 * Data contracts for an OAuth-style token response and for the claims read from an access token.
 * Each member's DataMember name matches its JSON field. AccessTokenExtractedData has no
 * DataMember, so contract-based serialization skips it and it has to be filled in separately.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVio.Authenticator.Desktop.SecurityAndAuthServices
{
    // Extracted from Access Token:
    [DataContract]
    public class Auth0AccessTokenData
    {
        [DataMember(Name = "iss")]
        public string Iss { get; set; }

        [DataMember(Name = "sub")]
        public string Sub { get; set; }

        [DataMember(Name = "aud")]
        public List<string> Aud { get; set; }

        /// <summary>
        /// In a JWT, iat and exp are times in seconds since the Unix epoch.
        /// </summary>
        [DataMember(Name = "iat")]
        public long Iat { get; set; }

        [DataMember(Name = "exp")]
        public long Exp { get; set; }

        [DataMember(Name = "azp")]
        public string Azp { get; set; }

        [DataMember(Name = "scope")]
        public string Scope { get; set; }
    }

    [DataContract]
    public class Auth0Tokens
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }

        [DataMember(Name = "id_token")]
        public string IdToken { get; set; }

        [DataMember(Name = "scope")]
        public string Scope { get; set; }

        /// <summary>
        /// Under OAuth 2, expires_in is the lifetime of the access token in seconds.
        /// </summary>
        [DataMember(Name = "expires_in")]
        public long ExpiresIn { get; set; }

        [DataMember(Name = "token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// This holds the decoded claims of AccessToken and is set apart from the token response
        /// itself.
        /// </summary>
        public Auth0AccessTokenData AccessTokenExtractedData { get; set; }
    }
}
