using Microsoft.Web.WebView2.WinForms;
using System;
using System.Diagnostics;
using CyvaVio.Authenticator.Desktop.SecurityAndAuthServices;
using CyvaVio.Authenticator.Desktop.Utilities;

namespace CyvaVio.Authenticator.Desktop
{
    /// <summary>
    /// This class has the public members that are called by the CASDesktopNative code
    /// to perform the logout workflows (cookie removal, HTTP calls to Security Services,
    /// Auth0 calls to perform the logout).
    /// </summary>
    public class Auth0LogoutWorkflow : Auth0WorkflowBase
    {
        private readonly string _sessionPath;
        private readonly string _refreshToken;

        /// <summary>
        /// Is this workflow task completed
        /// </summary>
        public override bool IsCompleted { get; protected set; }

        /// <summary>
        /// This class has the public members that are called by the CASDesktopNative code
        /// to perform the logout workflows (cookie removal, HTTP calls to Security Services,
        /// Auth0 calls to perform the logout).
        /// </summary>
        public Auth0LogoutWorkflow(string baseUri, string sessionPath, string udsLongToken, string refreshToken, SecurityServices securityServices, WebView2 webView)
            : base(baseUri, securityServices, webView)
        {
            _sessionPath = sessionPath;
            _refreshToken = refreshToken;
            UDSLongToken = udsLongToken;
        }

        /// <summary>
        /// Perform the complete logout workflow
        /// </summary>
        public override void Execute()
        {
            bool sessionsDeleted = false;

            var deleteSessionsUrl = new UriConstructor(BaseUri).SetRelativePath(_sessionPath).ToString();
            try
            {
                // A missing long token counts as nothing to delete, so the step is treated as
                // done.
                sessionsDeleted = string.IsNullOrEmpty(UDSLongToken) || securityServices.DeleteSession(deleteSessionsUrl, UDSLongToken);
            }
            catch (Exception ex)
            {
                // The first failure is recorded, but the flow continues so the Auth0 logout is
                // still attempted.
                ErrorMessage = ExceptionToString(ex);
            }

            try
            {
                string auth0Url = securityServices.GetAuth0LogoutURL(BaseUri);

                bool refreshTokenRevoked = string.IsNullOrEmpty(_refreshToken) || securityServices.RevokeRefreshToken(_refreshToken);

                if (_webView != null)
                {
                    CallbackMessage = WaitMessageFromWebViewBrowser(_webView, auth0Url, securityServices.Config.LogoutRedirectUri, true);
                }
                else
                {
                    Process.Start(auth0Url);
                    // The logout callback uses a fixed pipe name, because the logout URL has no
                    // state to derive one from.
                    CallbackMessage = WaitMessageFromBrowser("pipe-csdesktop-logout");
                }

                // Any callback text containing "error" anywhere is taken as a failed cookie
                // removal.
                bool auth0CookiesDeleted = !string.IsNullOrEmpty(CallbackMessage) && !CallbackMessage.Contains("error");
                // Completion requires all three steps: the server session, the refresh token and
                // the Auth0 cookies.
                IsCompleted = sessionsDeleted && auth0CookiesDeleted && refreshTokenRevoked;
            }
            catch (Exception ex)
            {
                // Appends, so an error from the session delete is kept.
                ErrorMessage += ExceptionToString(ex);
            }
        }
    }
}
