using System;
using System.Drawing;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CyvaVio.Authenticator.Desktop;
using CyvaVio.Authenticator.Desktop.Exceptions;
using CyvaVio.Authenticator.Desktop.SecurityAndAuthServices;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The PKCE sign-in and the logout through SecurityServices and WebViewManager, against the
    /// stand-in server (security service and identity provider) and the stand-in browser control.
    /// </summary>
    [Collection("server")]
    public class SecurityServicesTests
    {
        private const string Firm = "F100";
        private const string FirmWithoutAccount = "F200";

        private readonly SolbenorServerFixture fixture;

        public SecurityServicesTests(SolbenorServerFixture fixture)
        {
            this.fixture = fixture;
            fixture.Server.BrowserUser = "ann@alder.example";
        }

        [Fact]
        public void PkceSignInGivesTokensAndSecurityServiceTokens()
        {
            var services = NewServices();
            string verifier = NewVerifier();

            string loginUrl = services.GetAuth0LoginURL(fixture.BaseUrl, false, Challenge(verifier));
            Assert.StartsWith(fixture.BaseUrl + "authorize?", loginUrl);
            Assert.Contains("launchReason=InitialLogin", loginUrl);
            Assert.Contains("osEditionID=Professional", loginUrl);

            string callback = Redirect(loginUrl);
            Assert.StartsWith(services.Config.LoginRedirectUri + "?", callback);
            Assert.Equal(Auth0WorkflowBase.ExtractState(loginUrl), Auth0WorkflowBase.ExtractState(callback));

            string code = Auth0WorkflowBase.ExtractCode(callback);
            Auth0Tokens tokens = services.GetAuth0AccessTokens(code, verifier);
            Assert.False(string.IsNullOrEmpty(tokens.AccessToken));
            Assert.False(string.IsNullOrEmpty(tokens.RefreshToken));
            Assert.Equal(services.Config.ClientId, tokens.AccessTokenExtractedData.Azp);
            Assert.True(tokens.AccessTokenExtractedData.Exp > tokens.AccessTokenExtractedData.Iat);
            Assert.Throws<SecurityServiceException>(() => services.GetAuth0AccessTokens(code, verifier));

            SecurityServicesTokens serviceTokens = services.GetSecurityServicesTokens(fixture.BaseUrl, tokens.AccessToken, Firm, true);
            Assert.Equal(string.Empty, services.ErrorMessage);
            Assert.True(services.ValidateJwt(fixture.BaseUrl, serviceTokens.JwtToken, Firm));
            Assert.False(services.ValidateJwt(fixture.BaseUrl, serviceTokens.JwtToken, FirmWithoutAccount));
            Assert.True(services.ValidateUDSLongToken(fixture.BaseUrl, serviceTokens.UDSLongToken));

            Auth0Tokens renewed = services.RefreshAuth0Tokens(tokens.RefreshToken);
            Assert.False(string.IsNullOrEmpty(renewed.AccessToken));
            Assert.Equal(tokens.RefreshToken, renewed.RefreshToken);
        }

        [Fact]
        public void CodeIsRefusedWithAnotherVerifier()
        {
            var services = NewServices();
            string verifier = NewVerifier();
            string callback = Redirect(services.GetAuth0LoginURL(fixture.BaseUrl, false, Challenge(verifier)));

            var refusal = Assert.Throws<SecurityServiceException>(() =>
                services.GetAuth0AccessTokens(Auth0WorkflowBase.ExtractCode(callback), NewVerifier()));
            Assert.Equal(HttpStatusCode.Forbidden, refusal.StatusCode);
        }

        [Fact]
        public void FirmWithoutLinkedAccountIsRefused()
        {
            var services = NewServices();
            Auth0Tokens tokens = SignIn(services);

            SecurityServicesTokens serviceTokens = services.GetSecurityServicesTokens(fixture.BaseUrl, tokens.AccessToken, FirmWithoutAccount, true);

            Assert.Equal(string.Empty, serviceTokens.JwtToken);
            Assert.Equal(string.Empty, serviceTokens.UDSLongToken);
            Assert.False(string.IsNullOrEmpty(services.ErrorMessage));
        }

        [Theory]
        [InlineData(".identity-provider.example")]
        [InlineData("")]
        public void LoginAddressOffTheIdentityProvidersDomainIsRefused(string domain)
        {
            var services = NewServices();
            services.Config.Domain = domain;

            Assert.Throws<ArgumentException>(() =>
                services.GetAuth0LoginURL(fixture.BaseUrl, false, Challenge(NewVerifier())));
        }

        [Fact]
        public void LogoutEndsSessionRefreshTokenAndIdentityProviderSession()
        {
            var services = NewServices();
            Auth0Tokens tokens = SignIn(services);
            SecurityServicesTokens serviceTokens = services.GetSecurityServicesTokens(fixture.BaseUrl, tokens.AccessToken, Firm, true);
            string sessionUrl = fixture.BaseUrl + "api/security/v1/sessions/logout";

            Assert.Equal(services.Config.LogoutRedirectUri, Redirect(services.GetAuth0LogoutURL(fixture.BaseUrl)));
            Assert.True(services.DeleteSession(sessionUrl, serviceTokens.UDSLongToken));
            Assert.False(services.ValidateUDSLongToken(fixture.BaseUrl, serviceTokens.UDSLongToken));
            Assert.False(services.DeleteSession(sessionUrl, serviceTokens.UDSLongToken));
            Assert.True(services.RevokeRefreshToken(tokens.RefreshToken));
            Assert.Throws<SecurityServiceException>(() => services.RefreshAuth0Tokens(tokens.RefreshToken));
        }

        [Fact]
        public void WebViewManagerReturnsTheRedirectAddress()
        {
            var services = NewServices();
            string verifier = NewVerifier();
            string loginUrl = services.GetAuth0LoginURL(fixture.BaseUrl, false, Challenge(verifier));

            OnFormWithWebView(webView =>
            {
                var manager = new WebViewManager(webView, "com.cyvavio.csdesktop");

                string callback = manager.WaitMessageFromWebView(loginUrl, services.Config.LoginRedirectUri, false);
                Assert.StartsWith(services.Config.LoginRedirectUri + "?code=", callback);
                Assert.False(string.IsNullOrEmpty(services.GetAuth0AccessTokens(Auth0WorkflowBase.ExtractCode(callback), verifier).AccessToken));

                string logout = manager.WaitMessageFromWebView(services.GetAuth0LogoutURL(fixture.BaseUrl), services.Config.LogoutRedirectUri, true);
                Assert.Equal(services.Config.LogoutRedirectUri, logout);
            });
        }

        [Fact]
        public void LoginAndLogoutWorkflowsRunThroughTheEmbeddedBrowser()
        {
            var services = NewServices();

            OnFormWithWebView(webView =>
            {
                var login = new Auth0LoginWorkflow(fixture.BaseUrl, Firm, false, services, webView);
                login.Execute();
                Assert.True(login.IsCompleted, login.ErrorMessage);

                var logout = new Auth0LogoutWorkflow(fixture.BaseUrl, "api/security/v1/sessions/logout", login.UDSLongToken, login.Auth0Tokens.RefreshToken, services, webView);
                logout.Execute();
                Assert.True(logout.IsCompleted, logout.ErrorMessage);
                Assert.False(services.ValidateUDSLongToken(fixture.BaseUrl, login.UDSLongToken));

                var refused = new Auth0LoginWorkflow(fixture.BaseUrl, FirmWithoutAccount, false, services, webView);
                refused.Execute();
                Assert.False(refused.IsCompleted);
                Assert.Equal(services.ErrorMessage, refused.ErrorMessage);
            });
        }

        private SecurityServices NewServices()
        {
            var bundle = new ConfigurationBundle { Url = fixture.BaseUrl, firmId = Firm, applicationName = "Security.Tests" };
            return new SecurityServices(bundle);
        }

        private Auth0Tokens SignIn(SecurityServices services)
        {
            string verifier = NewVerifier();
            string callback = Redirect(services.GetAuth0LoginURL(fixture.BaseUrl, false, Challenge(verifier)));
            return services.GetAuth0AccessTokens(Auth0WorkflowBase.ExtractCode(callback), verifier);
        }

        private static string NewVerifier()
        {
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return Base64Url(bytes);
        }

        /// <summary>
        /// The S256 code challenge: BASE64URL(SHA256(verifier)).
        /// </summary>
        private static string Challenge(string verifier)
        {
            using (var sha256 = SHA256.Create())
            {
                return Base64Url(sha256.ComputeHash(Encoding.ASCII.GetBytes(verifier)));
            }
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Where the address sends a browser: its Location header.
        /// </summary>
        private static string Redirect(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.AllowAutoRedirect = false;
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                return response.Headers[HttpResponseHeader.Location];
            }
        }

        /// <summary>
        /// Runs the test on this thread while a form holding a hidden WebView2 control runs its
        /// message loop on a thread of its own, as in the sign-in dialog.
        /// </summary>
        private static void OnFormWithWebView(Action<WebView2> test)
        {
            Form form = null;
            WebView2 webView = null;
            var shown = new ManualResetEventSlim(false);
            var thread = new Thread(() =>
            {
                form = new Form { ShowInTaskbar = false, Size = new Size(480, 360) };
                webView = new WebView2 { Dock = DockStyle.Fill, Visible = false };
                form.Controls.Add(webView);
                form.Shown += (sender, e) => shown.Set();
                Application.Run(form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            try
            {
                Assert.True(shown.Wait(TimeSpan.FromSeconds(20)));
                test(webView);
            }
            finally
            {
                if (form != null && form.IsHandleCreated)
                {
                    form.Invoke(new Action(form.Close));
                }
                thread.Join(TimeSpan.FromSeconds(10));
            }
        }
    }
}
