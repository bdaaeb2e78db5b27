// Stand-in for the sign-in services and the Solbenor services, for running and testing on this machine.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbenorServer
{
    /// <summary>
    /// One HTTP server on 127.0.0.1 playing the security service, the identity provider and the
    /// Solbenor services. Tokens, codes, sessions and migrations live in memory for its lifetime.
    /// </summary>
    public partial class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Data data;
        private readonly byte[] secret = new byte[32];
        private readonly object sync = new object();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private Thread loop;

        public Server(int port, string dataFile, string uploadFolder, string browserUserEmail)
        {
            Port = port;
            data = Data.Load(dataFile);
            UploadFolder = uploadFolder;
            BrowserUser = browserUserEmail;
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(secret);
            }

            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Prefixes.Add($"http://localhost:{port}/");
        }

        public int Port { get; }

        /// <summary>
        /// The address of this server, ending with "/".
        /// </summary>
        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        /// <summary>
        /// Where uploads are kept: one folder per migration id.
        /// </summary>
        public string UploadFolder { get; }

        /// <summary>
        /// Email of the user signed in at the "browser", who is the one authorize answers for.
        /// </summary>
        public string BrowserUser { get; set; }

        public void Start()
        {
            Directory.CreateDirectory(UploadFolder);
            listener.Start();
            loop = new Thread(Listen) { IsBackground = true, Name = "SolbenorServer" };
            loop.Start();
        }

        public void Stop()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
        }

        public void Dispose()
        {
            Stop();
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                reply = Route(context.Request);
            }
            catch (Exception ex)
            {
                reply = Json(500, new { Message = ex.Message });
            }

            var response = context.Response;
            try
            {
                response.StatusCode = reply.Status;
                if (reply.Location != null)
                {
                    response.RedirectLocation = reply.Location;
                }

                if (reply.Body != null)
                {
                    response.ContentType = reply.ContentType;
                    response.ContentLength64 = reply.Body.Length;
                    response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                }

                response.Close();
            }
            catch (Exception)
            {
                response.Abort();
            }
        }

        /// <summary>
        /// Sends each method and path to its handler; anything else is 404.
        /// </summary>
        private Reply Route(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.Trim('/');
            var parts = path.Split('/');
            switch (request.HttpMethod + " " + path)
            {
                case "GET api/security/v1/desktop/csdesktop/config": return DesktopConfig();
                case "POST api/security/v1/oidc/auth-code/session": return AuthCodeSession(BodyJson(request));
                case "GET authorize": return Authorize(request.QueryString);
                case "POST oauth/token": return OAuthToken(Form(request));
                case "POST oauth/revoke": return OAuthRevoke(Form(request));
                case "GET v2/logout": return Logout(request.QueryString);
                case "POST api/security/v1/desktop/csdesktop/tokens": return DesktopTokens(request, BodyJson(request));
                case "POST api/security/v1/sessions/logout": return DeleteSession(request);
                case "GET api/security/v1/sessions": return SessionInfo(request);
                case "GET api/security/v1/jwt": return CheckJwt(request);
                case "GET api/mfa/v1/factors": return Factors(request);
                case "POST api/security/v2/sessions": return SignIn(BodyJson(request));
                case "POST api/internalsecurity/v1/sessions": return Impersonate(BodyJson(request));
                case "GET api/profiles/v1/accounts": return LinkedAccounts(request);
                case "GET api/internalprovisioningservices/v1/firm/uber-admin": return FirmAdmin(request.QueryString["companyId"]);
                case "GET api/security/v1/session-bindings": return SessionBindings(request);
                case "GET v1/documents/constraints": return Constraints(request);
                case "POST v2/migrations": return CreateMigration(request, BodyJson(request));
            }

            if (request.HttpMethod == "POST" && path.StartsWith("api/security/v1/sessions/accounts/") && parts.Length == 6)
            {
                return SwitchAccount(request, parts[5]);
            }

            if (request.HttpMethod == "GET" && path.StartsWith("api/internalprovisioningservices/v1/company/id/firm/") && parts.Length == 7)
            {
                return CompanyOfFirm(parts[6]);
            }

            if (path.StartsWith("v1/migrations/") && parts.Length == 3 && request.HttpMethod == "PATCH")
            {
                return PatchMigration(request, parts[2], Body(request));
            }

            if (path.StartsWith("v1/migrations/") && parts.Length == 4 && parts[3] == "files" && request.HttpMethod == "POST")
            {
                return Upload(request, parts[2]);
            }

            return Json(404, new { Message = "No resource at " + request.HttpMethod + " /" + path });
        }

        /// <summary>
        /// The live session named by the request's "UDSLongToken" or "Bearer" authorization, or null.
        /// </summary>
        private Session SessionOf(HttpListenerRequest request)
        {
            var token = TokenOf(request, "UDSLongToken") ?? TokenOf(request, "Bearer");
            lock (sync)
            {
                return token != null && sessions.TryGetValue(token, out var session) ? session : null;
            }
        }

        private Session NewSession(User user, Account account)
        {
            var session = new Session { Id = Guid.NewGuid().ToString(), LongToken = NewToken(), User = user, Account = account, Firm = data.FirmOf(account) };
            lock (sync)
            {
                sessions[session.LongToken] = session;
            }

            return session;
        }

        private static string TokenOf(HttpListenerRequest request, string scheme)
        {
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith(scheme + " ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var token = header.Substring(scheme.Length + 1).Trim();
            return token.Length == 0 ? null : token;
        }

        private static string Body(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The body as a JSON object; an empty or non-object body gives an empty object.
        /// </summary>
        private static JObject BodyJson(HttpListenerRequest request)
        {
            var body = Body(request);
            try
            {
                return JToken.Parse(body) as JObject ?? new JObject();
            }
            catch (JsonException)
            {
                return new JObject();
            }
        }

        /// <summary>
        /// A form body or a JSON body as name/value pairs.
        /// </summary>
        private static NameValueCollection Form(HttpListenerRequest request)
        {
            // The token and revoke endpoints accept a JSON body here as well as a form, although
            // RFC 6749 and RFC 7009 define these requests as application/x-www-form-urlencoded
            // only.
            if ((request.ContentType ?? string.Empty).StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
            {
                var form = new NameValueCollection();
                foreach (var property in BodyJson(request).Properties())
                {
                    form[property.Name] = property.Value.ToString();
                }

                return form;
            }

            return HttpUtility.ParseQueryString(Body(request));
        }

        private static Reply Json(int status, object body)
        {
            return new Reply { Status = status, ContentType = "application/json; charset=utf-8", Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)) };
        }

        private static Reply Text(int status, string text)
        {
            return new Reply { Status = status, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) };
        }

        private static Reply Redirect(string location)
        {
            return new Reply { Status = 302, Location = location };
        }

        private static string NewToken()
        {
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            return Base64Url(bytes);
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] FromBase64Url(string text)
        {
            var base64 = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }

        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// An HS256 JWT over the payload, signed with this server's secret.
        /// </summary>
        private string SignJwt(JObject payload)
        {
            var signed = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." + Base64Url(Encoding.UTF8.GetBytes(payload.ToString(Formatting.None)));
            using (var hmac = new HMACSHA256(secret))
            {
                return signed + "." + Base64Url(hmac.ComputeHash(Encoding.ASCII.GetBytes(signed)));
            }
        }

        /// <summary>
        /// The payload of a JWT this server signed and that has not expired, or null.
        /// </summary>
        private JObject ReadJwt(string jwt)
        {
            var parts = (jwt ?? string.Empty).Split('.');
            if (parts.Length != 3)
            {
                return null;
            }

            try
            {
                using (var hmac = new HMACSHA256(secret))
                {
                    if (Base64Url(hmac.ComputeHash(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]))) != parts[2])
                    {
                        return null;
                    }
                }

                var payload = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
                // RFC 7519 makes exp optional, but a payload without a numeric exp is refused
                // here. The header's alg, nbf, iss and aud are never checked. Because the secret
                // is drawn anew for each server, tokens signed before a restart fail.
                return (long?)payload["exp"] > Now ? payload : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// What one request is answered with.
        /// </summary>
        private class Reply
        {
            public int Status { get; set; }
            public string ContentType { get; set; }
            public byte[] Body { get; set; }
            public string Location { get; set; }
        }
    }
}
