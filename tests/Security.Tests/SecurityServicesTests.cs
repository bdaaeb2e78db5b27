/*
 * Exercises SecurityServices against the shared server: the PKCE code exchange with the redirect
 * followed by hand, refresh, the JWT firm check, one-time session deletion and a login-domain
 * check. It also runs the login and logout workflows through a WebView2 whose form runs on its own
 * STA thread. xUnit builds a new instance for each test, so the constructor resets the browser
 * user every time.
 */
using System;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using CyvaVio.Authenticator.Desktop;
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
        /// <summary>
        /// This is the firm the tests expect sign-in and JWT validation to refuse.
        /// </summary>
        private const string FirmWithoutAccount = "F200";

        private readonly SolbenorServerFixture fixture;

        public SecurityServicesTests(SolbenorServerFixture fixture)
        {
            this.fixture = fixture;
            // StartTests sets a different user on the same shared server, so each test here puts
            // this one back.
            fixture.Server.BrowserUser = "ann@alder.example";
        }

        [Fact]
        public void RenewalKeepsTheRefreshTokenAndTheJwtAndSessionHoldForTheirFirmAndOnce()
        {
            var services = NewServices();
            Auth0Tokens tokens = SignIn(services);
            SecurityServicesTokens serviceTokens = services.GetSecurityServicesTokens(fixture.BaseUrl, tokens.AccessToken, Firm, true);

            // Refreshing hands back the same refresh token rather than a new one.
            Assert.Equal(tokens.RefreshToken, services.RefreshAuth0Tokens(tokens.RefreshToken).RefreshToken);
            // A JWT issued for Firm does not validate for another firm.
            Assert.False(services.ValidateJwt(fixture.BaseUrl, serviceTokens.JwtToken, FirmWithoutAccount));

            string sessionUrl = fixture.BaseUrl + "api/security/v1/sessions/logout";
            Assert.True(services.DeleteSession(sessionUrl, serviceTokens.UDSLongToken));
            // The second delete fails because the first already ended the session.
            Assert.False(services.DeleteSession(sessionUrl, serviceTokens.UDSLongToken));
        }

        [Fact]
        public void LoginAddressOffTheIdentityProvidersDomainIsRefused()
        {
            var services = NewServices();
            services.Config.Domain = ".identity-provider.example";

            // The fixture's address is not under the configured domain, so building the login
            // address throws before any request is made.
            Assert.Throws<ArgumentException>(() =>
                services.GetAuth0LoginURL(fixture.BaseUrl, false, Auth0Helpers.GetCodeChallenge(Auth0Helpers.GenerateCodeVerifier())));
        }

        [Fact]
        public void LoginAndLogoutWorkflowsRunThroughTheEmbeddedBrowser()
        {
            var services = NewServices();

            OnFormWithWebView(webView =>
            {
                var login = new Auth0LoginWorkflow(fixture.BaseUrl, Firm, false, services, webView);
                login.Execute();
                // ErrorMessage is the assertion's failure text, shown only when the workflow does
                // not complete.
                Assert.True(login.IsCompleted, login.ErrorMessage);

                // Logout needs both the long token and the refresh token from the completed login.
                var logout = new Auth0LogoutWorkflow(fixture.BaseUrl, "api/security/v1/sessions/logout", login.UDSLongToken, login.Auth0Tokens.RefreshToken, services, webView);
                logout.Execute();
                Assert.True(logout.IsCompleted, logout.ErrorMessage);
                // After logout, the login's long token no longer validates.
                Assert.False(services.ValidateUDSLongToken(fixture.BaseUrl, login.UDSLongToken));

                var refused = new Auth0LoginWorkflow(fixture.BaseUrl, FirmWithoutAccount, false, services, webView);
                refused.Execute();
                Assert.False(refused.IsCompleted);
                // A refused login surfaces the services' own error message unchanged.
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
            string verifier = Auth0Helpers.GenerateCodeVerifier();
            string callback = Redirect(services.GetAuth0LoginURL(fixture.BaseUrl, false, Auth0Helpers.GetCodeChallenge(verifier)));
            // The verifier stays local and only its challenge goes into the login address. The
            // code from the callback must be exchanged with that same verifier.
            return services.GetAuth0AccessTokens(Auth0WorkflowBase.ExtractCode(callback), verifier);
        }

        /// <summary>
        /// Where the address sends a browser: its Location header.
        /// </summary>
        private static string Redirect(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            // Followed automatically, the redirect would lead on to the callback address and its
            // Location header would be lost.
            request.AllowAutoRedirect = false;
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                // Only a 302 carries the callback, and any other status fails here.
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
            // This is set only after Form.Shown, so the form and control exist before the test
            // touches the WebView2.
            var shown = new ManualResetEventSlim(false);
            var thread = new Thread(() =>
            {
                form = new Form { ShowInTaskbar = false, Size = new Size(480, 360) };
                webView = new WebView2 { Dock = DockStyle.Fill, Visible = false };
                form.Controls.Add(webView);
                form.Shown += (sender, e) => shown.Set();
                Application.Run(form);
            });
            // The apartment state must be STA and must be set before Start, since it cannot change
            // afterwards.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            try
            {
                // A form that never shows fails the test after 20 seconds instead of hanging it.
                Assert.True(shown.Wait(TimeSpan.FromSeconds(20)));
                test(webView);
            }
            finally
            {
                // form stays null if the thread failed early. Close must run on the form's own
                // thread, and closing ends Application.Run so the thread can finish within the
                // bounded Join.
                if (form != null && form.IsHandleCreated)
                {
                    form.Invoke(new Action(form.Close));
                }
                thread.Join(TimeSpan.FromSeconds(10));
            }
        }
    }
}
