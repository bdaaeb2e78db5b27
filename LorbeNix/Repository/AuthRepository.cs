/*
 * Talks to the security and provisioning services to sign in and to look up session details. The
 * three GetAuthData overloads post credentials, a linked account with a long token, or
 * impersonation credentials. Each overload stores the parsed AuthResponse in one shared field
 * exposed by CachedAuthInfo, so the latest sign-in replaces any earlier one. The impersonation
 * calls try a direct connection first and fall back to a fixed proxy. The user id and
 * linked-account lookups reuse an AuthResponse's long token through SetCommonHttpHeaders.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LorbeNix.Dto.Authorization;
using System.Web.Http;
using log4net;
using LorbeNix.Extension;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
using LorbeNix.DomainModel;

namespace LorbeNix.Repository
{
    public class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Starts as an empty response, so CachedAuthInfo is not null before the first sign-in
        /// unless a caller sets it to null.
        /// </summary>
        private AuthResponse cachedAuthInfo = new AuthResponse();

        /// <summary>
        /// The host and port are joined as host:port to build the WebProxy, which is used only when
        /// the useProxy flag is set.
        /// </summary>
        private const string AwsProxyServerAddress = "proxy.internal.example";
        private const string AwsProxyServerPort = "3128";

        public AuthResponse CachedAuthInfo
        {
            get { return cachedAuthInfo; }
            set { cachedAuthInfo = value; }
        }

        /// <summary>
        /// Posts the credentials, serialized with default Json.NET settings, to the v2 sessions
        /// endpoint. The body is parsed as AuthResponse whatever the status, and the HTTP status is
        /// copied onto it so callers can check for success.
        /// </summary>
        public async Task<AuthResponse> GetAuthData(string domainToUse, CredentialsModel credentials, string mediaType, string location)
        {
            var initialEndpoint = $"{domainToUse}/api/security/v2/sessions";

            using (var request = new HttpRequestMessage(HttpMethod.Post, initialEndpoint))
            {
                // Each call creates and disposes its own HttpClient with a 60-minute timeout.
                using (var httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(60) })
                {
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));

                    request.Content = new StringContent(JsonConvert.SerializeObject(credentials), Encoding.UTF8, mediaType);

                    var response = await httpClient.SendAsync(request);

                    cachedAuthInfo = await response.Content.ReadAsAsync<AuthResponse>();
                    cachedAuthInfo.StatusCode = response.StatusCode;
                    return cachedAuthInfo;
                }
            }
        }

        /// <summary>
        /// Starts a session for a linked account by posting with the caller's long token and no
        /// body. Like the credentials overload, it caches and returns the parsed body with the
        /// status attached.
        /// </summary>
        public async Task<AuthResponse> GetAuthData(string domainToUse, string linkedAccountId, string longToken, string location)
        {
            var initialEndpoint = $"{domainToUse}/api/security/v1/sessions/accounts/{linkedAccountId}";

            using (var request = new HttpRequestMessage(HttpMethod.Post, initialEndpoint))
            {
                using (var httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(60) })
                {
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("UDSLongToken", longToken);

                    var response = await httpClient.SendAsync(request);

                    cachedAuthInfo = await response.Content.ReadAsAsync<AuthResponse>();
                    cachedAuthInfo.StatusCode = response.StatusCode;
                    return cachedAuthInfo;
                }
            }
        }

        public async Task<AuthResponse> GetAuthData(string domainToUse, AuthRequestImpersonatedUser credentials, string mediaType, string location)
        {
            var endpoint = $"{domainToUse}/api/internalsecurity/v1/sessions";

            HttpResponseMessage response = null;
            // Only an HttpRequestException from the direct attempt triggers the proxy attempt. A
            // failure in the proxy attempt, or any other exception, propagates to the caller.
            try
            {
                response = await GetAuthForImpersonateUser(credentials, endpoint, mediaType, false);
            }
            catch (HttpRequestException)
            {
                response = await GetAuthForImpersonateUser(credentials, endpoint, mediaType, true);
            }

            // On success the cache is replaced by the body; on other statuses by an empty response
            // that carries the status, so an earlier sign-in is not returned as this one.
            if (response.IsSuccessStatusCode)
            {
                cachedAuthInfo = await response.Content.ReadAsAsync<AuthResponse>();
                cachedAuthInfo.StatusCode = response.StatusCode;
            }
            else
            {
                cachedAuthInfo = new AuthResponse { StatusCode = response.StatusCode };
            }

            // For 400, 401 and 403 the body is read as an HttpError, a dictionary of message
            // fields, and each value is written on its own line into ErrorMsg. For example, a body
            // of {"Message":"Bad credentials"} gives "Bad credentials" followed by a line break.
            // These statuses are not successes, so the body has not been read earlier in the
            // method.
            if (response.StatusCode == HttpStatusCode.Unauthorized
                || response.StatusCode == HttpStatusCode.Forbidden
                || response.StatusCode == HttpStatusCode.BadRequest)
            {
                var error = await response.Content.ReadAsAsync<HttpError>();
                var sbError = new StringBuilder();
                foreach (var pair in error)
                {
                    sbError.AppendLine(pair.Value.ToString());
                }

                cachedAuthInfo.ErrorMsg = sbError.ToString();
            }

            return cachedAuthInfo;
        }

        /// <summary>
        /// Looks up the impersonation user for a firm directly. If that yields null for any reason,
        /// the lookup is repeated through the proxy, and the proxy result, possibly null, is
        /// returned.
        /// </summary>
        public async Task<ImpersonateUserModel> GetImpersonateUserAttribute(string domainToUse, string firmId, string mediaType)
        {
            var impersonateUser = await GetImpersonateUserAllAttributes(domainToUse, firmId, mediaType, false);
            if (impersonateUser != null)
            {
                return impersonateUser;
            }

            return await GetImpersonateUserAllAttributes(domainToUse, firmId, mediaType, true);
        }

        /// <summary>
        /// Returns null without a request when the token is empty. It also returns null on a
        /// non-success status, or when the body has no user id.
        /// </summary>
        public async Task<string> GetUserIdAsync(AuthResponse auth, string initialDomain)
        {
            AuthUserSessionInfo userInfo = null;

            // A WebException is rethrown as InvalidOperationException with the method name. Any
            // other exception passes through unchanged.
            try
            {
                var initialEndpoint = $"{initialDomain}/api/security/v1/sessions";

                using (var httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(60) })
                {
                    if (httpClient.SetCommonHttpHeaders(auth))
                    {
                        var response = await httpClient.GetAsync(new Uri(initialEndpoint));
                        if (response.IsSuccessStatusCode)
                        {
                            userInfo = await response.Content.ReadAsAsync<AuthUserSessionInfo>();
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                throw new InvalidOperationException("GetUserIdAsync", ex);
            }

            return userInfo?.UserId;
        }

        /// <summary>
        /// Follows the same pattern as GetUserIdAsync against the profiles accounts endpoint. It
        /// returns null instead of a list when the token is empty or the status is not a success.
        /// </summary>
        public async Task<List<AuthLinkedAccountUser>> GetLinkedAccountsAsync(AuthResponse auth, string initialDomain)
        {
            List<AuthLinkedAccountUser> accounts = null;

            try
            {
                var initialEndpoint = $"{initialDomain}/api/profiles/v1/accounts";

                using (var httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(60) })
                {
                    if (httpClient.SetCommonHttpHeaders(auth))
                    {
                        var response = await httpClient.GetAsync(new Uri(initialEndpoint));
                        if (response.IsSuccessStatusCode)
                        {
                            accounts = await response.Content.ReadAsAsync<List<AuthLinkedAccountUser>>();
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                throw new InvalidOperationException("GetLinkedAccountsAsync", ex);
            }

            return accounts;
        }

        /// <summary>
        /// Posts the impersonation credentials with camel-case property names, unlike the plain
        /// credentials overload. It returns the raw response for the caller to interpret.
        /// </summary>
        private async Task<HttpResponseMessage> GetAuthForImpersonateUser(AuthRequestImpersonatedUser credentials, string endpoint, string mediaType, bool useProxy)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Post, endpoint))
            {
                using (var handler = new HttpClientHandler { Proxy = new WebProxy($"{AwsProxyServerAddress}:{AwsProxyServerPort}") })
                {
                    using (var httpClient = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(60) })
                    {
                        // UseProxy is set before the first send, while the handler can still be
                        // changed. The proxy object is attached in every case but is used only
                        // when useProxy is true.
                        handler.UseProxy = useProxy;

                        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));

                        request.Content = new StringContent(JsonConvert.SerializeObject(credentials, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() }), Encoding.UTF8, mediaType);

                        // SendAsync buffers the response body by default, so the caller can still
                        // read it after the client and handler here are disposed.
                        return await httpClient.SendAsync(request);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the firm id to a company id, then asks for the firm's admin user by that
        /// company id. Returns null if either call fails, if companyId is missing from the first
        /// body (its ToString throws), or if anything throws, because every exception is swallowed.
        /// </summary>
        private async Task<ImpersonateUserModel> GetImpersonateUserAllAttributes(string domainToUse, string firmId, string mediaType, bool useProxy)
        {
            var endpointCompanyId = $"{domainToUse}/api/internalprovisioningservices/v1/company/id/firm/{firmId}";
            try
            {
                var response = await GetForImpersonateUser(endpointCompanyId, mediaType, useProxy);
                if (response.IsSuccessStatusCode)
                {
                    // A body of {"companyId":"c1"} gives c1, which goes into the query string of
                    // the second call.
                    var companyId = (await response.Content.ReadAsAsync<JObject>())["companyId"].ToString();

                    var endpointUberAdmin = $"{domainToUse}/api/internalprovisioningservices/v1/firm/uber-admin?companyId={companyId}";
                    var responseImpersonateUser = await GetForImpersonateUser(endpointUberAdmin, mediaType, useProxy);
                    if (responseImpersonateUser.IsSuccessStatusCode)
                    {
                        return await responseImpersonateUser.Content.ReadAsAsync<ImpersonateUserModel>();
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// The GET counterpart of GetAuthForImpersonateUser, with the same direct-or-proxy switch
        /// and no authorization header.
        /// </summary>
        private async Task<HttpResponseMessage> GetForImpersonateUser(string endpoint, string mediaType, bool useProxy)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, endpoint))
            {
                using (var handler = new HttpClientHandler { Proxy = new WebProxy($"{AwsProxyServerAddress}:{AwsProxyServerPort}") })
                {
                    using (var httpClient = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(60) })
                    {
                        handler.UseProxy = useProxy;

                        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));

                        return await httpClient.SendAsync(request);
                    }
                }
            }
        }
    }
}
