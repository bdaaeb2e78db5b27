using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using CyvaVio.Authenticator.Desktop.Exceptions;
using CyvaVio.Authenticator.Desktop.Utilities;

namespace CyvaVio.Authenticator.Desktop.SecurityAndAuthServices
{
    /// <summary>
    /// The desktop configuration that the security service gives out: where its identity provider
    /// is, the client id and the addresses the provider sends the browser back to.
    /// </summary>
    [DataContract]
    public class SecurityServiceConfig
    {
        /// <summary>
        /// The identity provider's domain, the one UrlValidator expects. When it is empty,
        /// Constants.DefaultAuth0Domain is expected instead.
        /// </summary>
        [DataMember(Name = "domain")]
        public string Domain { get; set; }

        /// <summary>
        /// The identity provider's address; it ends with '/'.
        /// </summary>
        [DataMember(Name = "auth0BaseUrl")]
        public string Auth0BaseUrl { get; set; }

        [DataMember(Name = "clientId")]
        public string ClientId { get; set; }

        [DataMember(Name = "loginRedirectUri")]
        public string LoginRedirectUri { get; set; }

        [DataMember(Name = "logoutRedirectUri")]
        public string LogoutRedirectUri { get; set; }
    }

    /// <summary>
    /// The HTTP client of the security service (the workflows' base address) and of the identity
    /// provider that the service's configuration names. A call that fails, on the network or with
    /// a status it does not expect, throws SecurityServiceException; a refusal that the service
    /// explains is kept in ErrorMessage.
    /// </summary>
    public class SecurityServices
    {
        private static readonly Log log = new Log(typeof(SecurityServices));

        /// <summary>
        /// The identity provider's logout endpoint, relative to its address.
        /// </summary>
        private const string Auth0LogoutPath = "v2/logout";
        private const string CodeChallengeMethod = "S256";

        private readonly ConfigurationBundle _configure;
        private readonly ParameterizedUrlBuilder _urlBuilder;
        private readonly object _configLock = new object();
        private SecurityServiceConfig _config;

        public SecurityServices(ConfigurationBundle configurationBundle)
        {
            _configure = configurationBundle ??
                throw new ArgumentNullException(nameof(configurationBundle));
            _urlBuilder = new ParameterizedUrlBuilder(_configure);
        }

        /// <summary>
        /// Sent with the next sign-in address as its launchReason.
        /// </summary>
        public LaunchReason LaunchReason { get; set; } = LaunchReason.InitialLogin;

        /// <summary>
        /// The security service's desktop configuration, fetched on first use and kept.
        /// </summary>
        public SecurityServiceConfig Config
        {
            get
            {
                lock (_configLock)
                {
                    if (_config == null)
                    {
                        _config = FetchConfig();
                    }
                    return _config;
                }
            }
        }

        /// <summary>
        /// The text of the last refusal; empty when the last call was not refused.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Opens an auth-code session for this S256 code challenge and a fresh state, and returns
        /// the identity provider's authorize address with the product's query parameters. The
        /// address must be on the identity provider's domain, or UrlValidator throws. A refusal
        /// returns an empty string and sets ErrorMessage.
        /// </summary>
        public string GetAuth0LoginURL(string baseUri, bool mfaOption, string codeChallenge)
        {
            ErrorMessage = string.Empty;
            SecurityServiceConfig config = Config;

            var body = new Dictionary<string, object>
            {
                ["state"] = Auth0Helpers.GenerateCodeVerifier(),
                ["codeChallenge"] = codeChallenge,
                ["codeChallengeMethod"] = CodeChallengeMethod,
                ["redirectUri"] = config.LoginRedirectUri,
                ["mfa"] = mfaOption
            };
            string url = new UriConstructor(baseUri).SetRelativePath(Constants.DefaultSessionPath).ToString();
            Reply reply = Send("POST", url, null, body);

            if (!reply.IsSuccess)
            {
                return Refused(reply, string.Empty);
            }

            string authorizeUrl = ReadString(reply.Body, "authorizeUrl");
            if (string.IsNullOrEmpty(authorizeUrl))
            {
                throw new SecurityServiceException("The security service returned no sign-in address");
            }

            _urlBuilder.SetVolatileQueryParameter(Constants.QueryParameterLaunchReason, LaunchReason.ToString());
            string loginUrl = _urlBuilder.BuildUrl(authorizeUrl).AbsoluteUri;
            return UrlValidator.GetValidatedUrl(loginUrl, ExpectedDomain(config));
        }

        /// <summary>
        /// Exchanges the authorization code and its code verifier for the identity provider's
        /// tokens.
        /// </summary>
        public Auth0Tokens GetAuth0AccessTokens(string code, string codeVerifier)
        {
            SecurityServiceConfig config = Config;
            var form = new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["client_id"] = config.ClientId,
                ["code"] = code,
                ["code_verifier"] = codeVerifier,
                ["redirect_uri"] = config.LoginRedirectUri
            };
            return RequestAuth0Tokens(form, null);
        }

        /// <summary>
        /// Gets a new access token for the refresh token. The refresh token is kept when the reply
        /// does not carry one.
        /// </summary>
        public Auth0Tokens RefreshAuth0Tokens(string refreshToken)
        {
            SecurityServiceConfig config = Config;
            var form = new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["client_id"] = config.ClientId,
                ["refresh_token"] = refreshToken
            };
            return RequestAuth0Tokens(form, refreshToken);
        }

        /// <summary>
        /// Trades the identity provider's access token for the Solbenor JWT and the UDS long token
        /// of this firm. A refusal returns tokens that are empty and puts the reply's message into
        /// ErrorMessage.
        /// </summary>
        public SecurityServicesTokens GetSecurityServicesTokens(string baseUri, string accessToken, string firmId, bool createSession)
        {
            ErrorMessage = string.Empty;
            var body = new Dictionary<string, object>
            {
                ["firmId"] = firmId,
                ["createSession"] = createSession
            };
            string url = new UriConstructor(baseUri).SetRelativePath(Constants.DefaultSecurityServiceGetTokensPath).ToString();
            Reply reply = Send("POST", url, "Bearer " + accessToken, body);

            if (!reply.IsSuccess)
            {
                string message = Refused(reply, string.Empty);
                return new SecurityServicesTokens { JwtToken = string.Empty, UDSLongToken = string.Empty, Message = message };
            }

            SecurityServicesTokens tokens = JsonSerializationHelper.JSONDeserialize<SecurityServicesTokens>(reply.Body);
            if (string.IsNullOrEmpty(tokens.JwtToken) && string.IsNullOrEmpty(ErrorMessage))
            {
                ErrorMessage = string.IsNullOrEmpty(tokens.Message) ? "No token returned from the security service" : tokens.Message;
            }
            return tokens;
        }

        /// <summary>
        /// The identity provider's logout address, which sends the browser back to the logout
        /// redirect address.
        /// </summary>
        public string GetAuth0LogoutURL(string baseUri)
        {
            SecurityServiceConfig config = Config;
            string url = new UriConstructor(config.Auth0BaseUrl)
                .SetRelativePath(Auth0LogoutPath)
                .SetQueryParam("client_id", HttpUtility.UrlEncode(config.ClientId))
                .SetQueryParam("returnTo", HttpUtility.UrlEncode(config.LogoutRedirectUri))
                .ToString();
            return UrlValidator.GetValidatedUrl(url, ExpectedDomain(config));
        }

        /// <summary>
        /// Ends the security service's session of the UDS long token. False when the service
        /// refuses (the session is not known).
        /// </summary>
        public bool DeleteSession(string url, string udsLongToken)
        {
            ErrorMessage = string.Empty;
            Reply reply = Send("POST", url, "UDSLongToken " + udsLongToken, null);
            return reply.IsSuccess || Refused(reply, false);
        }

        /// <summary>
        /// Revokes the refresh token at the identity provider. False when the provider refuses.
        /// </summary>
        public bool RevokeRefreshToken(string refreshToken)
        {
            ErrorMessage = string.Empty;
            SecurityServiceConfig config = Config;
            var body = new Dictionary<string, object>
            {
                ["client_id"] = config.ClientId,
                ["token"] = refreshToken
            };
            string url = new UriConstructor(config.Auth0BaseUrl).SetRelativePath(Constants.DefaultAuth0RevokeRefreshTokenPath).ToString();
            Reply reply = Send("POST", url, null, body);
            return reply.IsSuccess || Refused(reply, false);
        }

        /// <summary>
        /// Asks the security service whether the JWT is live and was made for this firm.
        /// </summary>
        public bool ValidateJwt(string baseUri, string jwt, string firmId)
        {
            ErrorMessage = string.Empty;
            var uri = new UriConstructor(baseUri).SetRelativePath(Constants.DefaultJwtValidationPath);
            if (!string.IsNullOrEmpty(firmId))
            {
                uri.SetQueryParam(Constants.QueryParameterFirmId, HttpUtility.UrlEncode(firmId));
            }
            Reply reply = Send("GET", uri.ToString(), "Bearer " + jwt, null);
            if (!reply.IsSuccess)
            {
                return Refused(reply, false);
            }
            return ReadBool(reply.Body, "valid");
        }

        /// <summary>
        /// Asks the security service whether the session of the UDS long token is live.
        /// </summary>
        public bool ValidateUDSLongToken(string baseUri, string udsLongToken)
        {
            ErrorMessage = string.Empty;
            string url = new UriConstructor(baseUri).SetRelativePath(Constants.DefaultSessionUDSPath).ToString();
            Reply reply = Send("GET", url, "UDSLongToken " + udsLongToken, null);
            return reply.IsSuccess || Refused(reply, false);
        }

        private SecurityServiceConfig FetchConfig()
        {
            string url = new UriConstructor(_configure.Url).SetRelativePath(Constants.DefaultSecurityServiceConfigPath).ToString();
            Reply reply = Send("GET", url, null, null);
            if (!reply.IsSuccess)
            {
                throw new SecurityServiceException(
                    string.Format("The security service configuration could not be read: {0} {1}", (int)reply.StatusCode, reply.Body));
            }
            return JsonSerializationHelper.JSONDeserialize<SecurityServiceConfig>(reply.Body);
        }

        private static string ExpectedDomain(SecurityServiceConfig config)
        {
            return string.IsNullOrEmpty(config.Domain) ? Constants.DefaultAuth0Domain : config.Domain;
        }

        private Auth0Tokens RequestAuth0Tokens(IDictionary<string, string> form, string refreshToken)
        {
            ErrorMessage = string.Empty;
            string url = new UriConstructor(Config.Auth0BaseUrl).SetRelativePath(Constants.DefaultAuth0AccessTokenPath).ToString();
            Reply reply = Send("POST", url, null, form);
            if (!reply.IsSuccess)
            {
                // The identity provider explains a refusal in error_description; without the
                // tokens the workflow cannot go on, so this is a failed call.
                string description = ReadString(reply.Body, "error_description");
                ErrorMessage = string.IsNullOrEmpty(description) ? ReadString(reply.Body, "error") : description;
                throw new SecurityServiceException(
                    string.Format("The identity provider refused the token request ({0}): {1}", (int)reply.StatusCode, ErrorMessage));
            }

            Auth0Tokens tokens = JsonSerializationHelper.JSONDeserialize<Auth0Tokens>(reply.Body);
            if (string.IsNullOrEmpty(tokens.RefreshToken))
            {
                tokens.RefreshToken = refreshToken;
            }
            tokens.AccessTokenExtractedData = ExtractAccessTokenData(tokens.AccessToken);
            return tokens;
        }

        /// <summary>
        /// The access token is a JWT; its middle part holds the claims.
        /// </summary>
        private static Auth0AccessTokenData ExtractAccessTokenData(string accessToken)
        {
            string[] parts = (accessToken ?? string.Empty).Split('.');
            if (parts.Length < 2)
            {
                log.LogError("The access token is not a JWT; its claims are not read");
                return null;
            }
            try
            {
                return JsonSerializationHelper.JSONDeserialize<Auth0AccessTokenData>(Auth0Helpers.DecodeBase64(parts[1]));
            }
            catch (Exception ex)
            {
                log.LogError("The access token's claims could not be read: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A 4xx reply is the service's refusal: its message goes into ErrorMessage and the
        /// caller's refusal value is returned. Any other status is a failed call.
        /// </summary>
        private T Refused<T>(Reply reply, T refusal)
        {
            int status = (int)reply.StatusCode;
            if (status < 400 || status > 499)
            {
                throw new SecurityServiceException(
                    string.Format("Unexpected reply from {0}: {1} {2}", reply.Url, status, reply.Body));
            }

            string message = ReadString(reply.Body, "message");
            if (string.IsNullOrEmpty(message))
            {
                message = ReadString(reply.Body, "error_description");
            }
            ErrorMessage = string.IsNullOrEmpty(message) ? string.Format("Refused by {0}: {1}", reply.Url, status) : message;
            log.LogError(ErrorMessage);
            return refusal;
        }

        private static string ReadString(string json, string name)
        {
            Dictionary<string, object> values = ReadObject(json);
            return values != null && values.TryGetValue(name, out object value) && value != null ? value.ToString() : string.Empty;
        }

        private static bool ReadBool(string json, string name)
        {
            Dictionary<string, object> values = ReadObject(json);
            return values != null && values.TryGetValue(name, out object value) && value is bool b && b;
        }

        private static Dictionary<string, object> ReadObject(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            try
            {
                return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// One request. A JSON object is sent for a dictionary of objects, a form for a dictionary
        /// of strings. Any status comes back as a reply; only a failure to get one throws.
        /// </summary>
        private Reply Send(string method, string url, string authorization, object body)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.Accept = "application/json";
                request.AllowAutoRedirect = false;
                request.Timeout = (int)Math.Min(int.MaxValue, Math.Max(1, _configure.OnlineTimeoutSeconds) * 1000);
                request.ReadWriteTimeout = request.Timeout;
                request.ServicePoint.Expect100Continue = false;
                if (!string.IsNullOrEmpty(authorization))
                {
                    request.Headers.Add(HttpRequestHeader.Authorization, authorization);
                }

                byte[] content = null;
                if (body is IDictionary<string, string> form)
                {
                    var pairs = new List<string>();
                    foreach (var pair in form)
                    {
                        pairs.Add(HttpUtility.UrlEncode(pair.Key) + "=" + HttpUtility.UrlEncode(pair.Value ?? string.Empty));
                    }
                    request.ContentType = "application/x-www-form-urlencoded";
                    content = Encoding.UTF8.GetBytes(string.Join("&", pairs));
                }
                else if (body != null)
                {
                    request.ContentType = "application/json";
                    content = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(body));
                }
                else if (method == "POST")
                {
                    content = new byte[0];
                }

                if (content != null)
                {
                    request.ContentLength = content.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(content, 0, content.Length);
                    }
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return new Reply(url, response);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                using (response)
                {
                    return new Reply(url, response);
                }
            }
            catch (Exception ex) when (ex is WebException || ex is IOException || ex is UriFormatException)
            {
                throw new SecurityServiceException(string.Format("{0} {1} failed: {2}", method, url, ex.Message), ex);
            }
        }

        private class Reply
        {
            public Reply(string url, HttpWebResponse response)
            {
                Url = url;
                StatusCode = response.StatusCode;
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    Body = reader.ReadToEnd();
                }
            }

            public string Url { get; }
            public HttpStatusCode StatusCode { get; }
            public string Body { get; }
            public bool IsSuccess => (int)StatusCode >= 200 && (int)StatusCode <= 299;
        }
    }
}
