// Stand-in for the sign-in services and the Solbenor services, for running and testing on this machine.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace SolbenorServer
{
    /// <summary>
    /// The security service and the identity provider: desktop configuration, PKCE sign-in,
    /// identity-provider tokens, security-service tokens, sessions, JWT checks and MFA factors.
    /// </summary>
    public partial class Server
    {
        public const string ClientId = "csdesktop-client";
        public const string LoginRedirectUri = "com.cyvavio.csdesktop://callback";
        public const string LogoutRedirectUri = "com.cyvavio.csdesktop://logout";
        private const string Scope = "openid profile email offline_access";

        private readonly Dictionary<string, Grant> codes = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> accessTokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> refreshTokens = new Dictionary<string, Grant>();

        private Reply DesktopConfig()
        {
            return Json(200, new { domain = "127.0.0.1", auth0BaseUrl = BaseUrl, clientId = ClientId, loginRedirectUri = LoginRedirectUri, logoutRedirectUri = LogoutRedirectUri });
        }

        private Reply AuthCodeSession(JObject body)
        {
            var state = (string)body["state"];
            var challenge = (string)body["codeChallenge"];
            var redirectUri = (string)body["redirectUri"];
            if (string.IsNullOrEmpty(state) || string.IsNullOrEmpty(challenge) || string.IsNullOrEmpty(redirectUri) || body["mfa"] == null)
            {
                return Json(400, new { message = "state, codeChallenge, codeChallengeMethod, redirectUri and mfa are required" });
            }

            if ((string)body["codeChallengeMethod"] != "S256")
            {
                return Json(400, new { message = "codeChallengeMethod must be S256" });
            }

            var url = BaseUrl + "authorize?response_type=code&client_id=" + ClientId
                + "&redirect_uri=" + Uri.EscapeDataString(redirectUri)
                + "&scope=" + Uri.EscapeDataString(Scope)
                + "&code_challenge=" + Uri.EscapeDataString(challenge) + "&code_challenge_method=S256"
                + "&state=" + Uri.EscapeDataString(state)
                + ((bool)body["mfa"] ? "&acr_values=mfa" : string.Empty);
            return Json(200, new { authorizeUrl = url });
        }

        /// <summary>
        /// The "browser" is signed in as BrowserUser: a code bound to the challenge goes back to the
        /// redirect address.
        /// </summary>
        private Reply Authorize(NameValueCollection query)
        {
            // No sign-in page is shown. A real OpenID Connect authorize endpoint authenticates the
            // person at the browser; this one issues a code for the BrowserUser account at once,
            // and acr_values=mfa is only recorded in the grant.
            var user = data.UserByEmail(BrowserUser);
            if (query["response_type"] != "code" || query["client_id"] != ClientId)
            {
                // Every refusal here is a plain-text 400, whereas RFC 6749 sends errors for a
                // valid redirect address back to it as error and state query parameters.
                return Text(400, "Unknown client or response type");
            }

            if (query["redirect_uri"] != LoginRedirectUri)
            {
                return Text(400, "The redirect address is not allowed");
            }

            // RFC 7636 lets a client leave out PKCE or use the plain method, which is the default
            // when code_challenge_method is absent; this stub refuses both.
            if (string.IsNullOrEmpty(query["code_challenge"]) || query["code_challenge_method"] != "S256")
            {
                return Text(400, "A S256 code challenge is required");
            }

            if (user == null)
            {
                return Text(400, "Nobody is signed in at this browser");
            }

            var code = NewToken();
            lock (sync)
            {
                codes[code] = new Grant { User = user, Mfa = query["acr_values"] == "mfa", Challenge = query["code_challenge"], RedirectUri = query["redirect_uri"], Expires = Now + 300 };
            }

            return Redirect(query["redirect_uri"] + "?code=" + Uri.EscapeDataString(code) + "&state=" + Uri.EscapeDataString(query["state"] ?? string.Empty));
        }

        private Reply OAuthToken(NameValueCollection form)
        {
            if (form["client_id"] != ClientId)
            {
                return InvalidGrant("Unknown client");
            }

            Grant grant;
            lock (sync)
            {
                if (form["grant_type"] == "authorization_code")
                {
                    if (!codes.TryGetValue(form["code"] ?? string.Empty, out grant) || grant.Expires < Now)
                    {
                        return InvalidGrant("The code is not known or has expired");
                    }

                    // A code is used once, whether or not the verifier matches.
                    codes.Remove(form["code"]);
                    string hash;
                    using (var sha = SHA256.Create())
                    {
                        hash = Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(form["code_verifier"] ?? string.Empty)));
                    }

                    // RFC 6749 requires redirect_uri at the token endpoint when the authorize
                    // request carried one, as it always does here; this stub accepts a missing one
                    // and refuses only a different one.
                    if (hash != grant.Challenge || (form["redirect_uri"] != null && form["redirect_uri"] != grant.RedirectUri))
                    {
                        return InvalidGrant("The code verifier or redirect address does not match");
                    }

                    grant.RefreshToken = NewToken();
                    refreshTokens[grant.RefreshToken] = grant;
                }
                else if (form["grant_type"] == "refresh_token")
                {
                    if (!refreshTokens.TryGetValue(form["refresh_token"] ?? string.Empty, out grant))
                    {
                        return InvalidGrant("The refresh token is not live");
                    }
                }
                else
                {
                    return Json(400, new { error = "unsupported_grant_type", error_description = "Unsupported grant type" });
                }
            }

            var issued = Now;
            var access = new JObject
            {
                ["iss"] = BaseUrl, ["sub"] = grant.User.UserId, ["aud"] = new JArray(BaseUrl + "api/security", BaseUrl + "userinfo"),
                ["iat"] = issued, ["exp"] = issued + 3600, ["azp"] = ClientId, ["scope"] = Scope,
            };
            if (grant.Mfa)
            {
                access["mfa"] = true;
            }

            var accessToken = SignJwt(access);
            lock (sync)
            {
                accessTokens[accessToken] = grant;
            }

            var idToken = SignJwt(new JObject { ["iss"] = BaseUrl, ["sub"] = grant.User.UserId, ["aud"] = ClientId, ["iat"] = issued, ["exp"] = issued + 3600, ["email"] = grant.User.Email, ["name"] = grant.User.Name });
            return Json(200, new { access_token = accessToken, refresh_token = grant.RefreshToken, id_token = idToken, scope = Scope, expires_in = 3600, token_type = "Bearer" });
        }

        private Reply OAuthRevoke(NameValueCollection form)
        {
            if (form["client_id"] != ClientId || string.IsNullOrEmpty(form["token"]))
            {
                return Json(400, new { error = "invalid_request", error_description = "client_id and token are required" });
            }

            lock (sync)
            {
                refreshTokens.Remove(form["token"]);
            }

            return new Reply { Status = 200 };
        }

        private Reply Logout(NameValueCollection query)
        {
            return string.IsNullOrEmpty(query["returnTo"]) ? Text(400, "returnTo is required") : Redirect(query["returnTo"]);
        }

        /// <summary>
        /// Exchanges a live identity-provider access token for a Solbenor JWT and a new UDS long
        /// token in one of the user's firms.
        /// </summary>
        private Reply DesktopTokens(HttpListenerRequest request, JObject body)
        {
            Grant grant = null;
            var accessToken = TokenOf(request, "Bearer");
            lock (sync)
            {
                if (accessToken == null || !accessTokens.TryGetValue(accessToken, out grant) || ReadJwt(accessToken) == null)
                {
                    return Json(401, new { message = "The access token is not live" });
                }
            }

            // A sign-in without a firm id is for the user's home account.
            var firmId = (string)body["firmId"];
            if (string.IsNullOrEmpty(firmId))
            {
                firmId = grant.User.Accounts.FirstOrDefault(a => a.Home)?.FirmId;
            }

            var account = grant.User.Accounts.FirstOrDefault(a => a.FirmId == firmId);
            if (data.FirmById(firmId) == null)
            {
                return Json(403, new { message = $"Firm {firmId} is not known" });
            }

            if (account == null)
            {
                return Json(403, new { message = $"The user has no account in firm {firmId}" });
            }

            var jwt = SignJwt(new JObject { ["uid"] = grant.User.UserId, ["email"] = grant.User.Email, ["mfa"] = grant.Mfa ? "passed" : "not-required", ["firm"] = firmId, ["iat"] = Now, ["exp"] = Now + 3600 });
            var uds = (bool?)body["createSession"] == true ? NewSession(grant.User, account).LongToken : string.Empty;
            return Json(200, new { domain = BaseUrl.TrimEnd('/'), tokenValue = jwt, uds, message = string.Empty });
        }

        private Reply DeleteSession(HttpListenerRequest request)
        {
            var session = SessionOf(request);
            if (session == null)
            {
                return Json(401, new { message = "The session is not live" });
            }

            lock (sync)
            {
                sessions.Remove(session.LongToken);
            }

            return new Reply { Status = 204 };
        }

        private Reply SessionInfo(HttpListenerRequest request)
        {
            var session = SessionOf(request);
            return session == null
                ? Json(401, new { Message = "The session is not live" })
                : Json(200, new { PrismGuid = session.User.UserId, EmailAddress = session.User.Email, SessionId = session.Id });
        }

        private Reply CheckJwt(HttpListenerRequest request)
        {
            var claims = ReadJwt(TokenOf(request, "Bearer"));
            var firmId = request.QueryString["firmId"];
            return claims != null && (firmId == null || (string)claims["firm"] == firmId)
                ? Json(200, new { valid = true })
                : Json(401, new { message = "The JWT is not valid for this firm" });
        }

        private Reply Factors(HttpListenerRequest request)
        {
            var claims = ReadJwt(TokenOf(request, "Bearer"));
            var user = claims == null ? null : data.UserById((string)claims["uid"]);
            return user == null ? Json(401, new { message = "The JWT is not valid" }) : Json(200, user.Factors);
        }

        private static Reply InvalidGrant(string description)
        {
            return Json(403, new { error = "invalid_grant", error_description = description });
        }

        /// <summary>
        /// What a code, access token or refresh token stands for.
        /// </summary>
        private class Grant
        {
            public User User { get; set; }
            public bool Mfa { get; set; }
            public string Challenge { get; set; }
            public string RedirectUri { get; set; }
            public string RefreshToken { get; set; }
            public long Expires { get; set; }
        }
    }
}
