using Microsoft.Web.WebView2.WinForms;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using CyvaVio.Authenticator.Desktop.SecurityAndAuthServices;

namespace CyvaVio.Authenticator.Desktop
{
    /// <summary>
    /// This class has the members that are called by the CASDesktopNative code
    /// to perform the login workflows (HTTP calls to Security Services, logout from Auth0
    /// in the case of a login error, and Auth0 calls to perform the login).
    /// We are converting this from an interface for the USS-based architecture to a class
    /// for the C#-based architecture.
    /// </summary>
    public class Auth0LoginWorkflow : Auth0WorkflowBase
    {
        private readonly bool _mfaOption;
        private readonly string _firmId;

        /// <summary>
        /// Get the JWT token created during the dela token callback
        /// </summary>
        public string JwtToken { get; private set; }


        /// <summary>
        /// This Task has run to completion, i.e. all errors have been handled and CallbackMessages and ErrorMessages are set.
        /// </summary>
        public override bool IsCompleted =>
            !string.IsNullOrEmpty(JwtToken) && !string.IsNullOrEmpty(Auth0Tokens?.AccessToken);

        /// <summary>
        /// This class has the members that are called by the CASDesktopNative code
        /// to perform the login workflows (HTTP calls to Security Services, logout from Auth0
        /// in the case of a login error, and Auth0 calls to perform the login).
        /// We are converting this from an interface for the USS-based architecture to a class
        /// for the C#-based architecture.
        /// </summary>
        public Auth0LoginWorkflow(string baseUri, string firmId, bool mfaOption, SecurityServices securityServices, WebView2 webView)
            : base(baseUri, securityServices, webView)
        {
            _firmId = firmId;
            _mfaOption = mfaOption;
        }

        /// <summary>
        /// Perform the through login workflow
        /// </summary>
        public override void Execute()
        {
            bool isLogoutRequired = true;
            ErrorMessage = string.Empty;

            try
            {
                // Code challenge: the verifier stays local and only its challenge goes into the
                // URL; the verifier is sent later with the code.
                string codeVerifier = Auth0Helpers.GenerateCodeVerifier();
                string codeChallenge = Auth0Helpers.GetCodeChallenge(codeVerifier);

                string auth0LoginUrl = securityServices.GetAuth0LoginURL(BaseUri, _mfaOption, codeChallenge);

                if (string.IsNullOrEmpty(auth0LoginUrl))
                {
                    ErrorMessage = string.IsNullOrEmpty(securityServices.ErrorMessage) ?
                        "Empty Auth0 URL returned from SecurityServices" : securityServices.ErrorMessage;
                    return;
                }

                if (_webView != null)
                {
                    CallbackMessage = WaitMessageFromWebViewBrowser(_webView, auth0LoginUrl, securityServices.Config.LoginRedirectUri, false);
                }
                else
                {
                    using (Process browser = new Process())
                    {
                        try
                        {
                            browser.StartInfo.FileName = auth0LoginUrl;
                            browser.StartInfo.UseShellExecute = true;

                            browser.EnableRaisingEvents = true;
                            browser.Exited += (object sender, EventArgs e) =>
                            {
                                Process process = (Process)sender;
                                // A nonzero exit of the launched handler is treated as a failed
                                // browser start; cancelling makes the pipe wait return an empty
                                // message.
                                if (process.ExitCode != 0)
                                {
                                    ErrorMessage = string.Format("Error: Failed to open external browser - error {0}\n", process.ExitCode);
                                    //No logout if browser cannot be opened - the logout will open the browser
                                    isLogoutRequired = false;
                                    CancelTokenSrc.Cancel();
                                }
                            };
                            browser.Start();
                        }
                        catch (Exception e)
                        {
                            //No logout if browser cannot be opened - the logout will open the browser
                            isLogoutRequired = false;
                            throw new Exception("Failed to open external browser", e);
                        }

                        // The pipe name must match the state in the login URL, because the handler
                        // forwards the callback to that pipe.
                        string state = ExtractState(auth0LoginUrl);
                        CallbackMessage = WaitMessageFromBrowser(state);
                    }
                }

                string code = ExtractCode(CallbackMessage);
                Auth0Tokens = securityServices.GetAuth0AccessTokens(code, codeVerifier);

                SecurityServicesTokens tokens = securityServices.GetSecurityServicesTokens(BaseUri, Auth0Tokens.AccessToken, _firmId, true);
                // A null here leaves IsCompleted false even when no exception occurred.
                JwtToken = tokens?.JwtToken; //note: it could be null if the user login is rejected
                UDSLongToken = tokens?.UDSLongToken;

                if(!string.IsNullOrEmpty(securityServices.ErrorMessage))
                {
                    ErrorMessage = securityServices.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage += ExceptionToString(ex);
            }
            finally //logout in case of error
            {
                // The non-short-circuit & is harmless here since both operands are plain bools;
                // the logout clears the Auth0 session after any recorded error unless the browser
                // could not be opened or the workflow was cancelled.
                if (!string.IsNullOrEmpty(ErrorMessage) & isLogoutRequired & !CancelTokenSrc.IsCancellationRequested)
                {
                    try
                    {
                        // Tokens are cleared first so a partially successful login is never
                        // reported as complete.
                        Auth0Tokens = null;
                        JwtToken = null;
                        UDSLongToken = null;


                        string auth0LogoutUrl = securityServices.GetAuth0LogoutURL(BaseUri);
                        if (_webView != null)
                        {
                            WaitMessageFromWebViewBrowser(_webView, auth0LogoutUrl, securityServices.Config.LogoutRedirectUri, true);
                        }
                        else
                        {
                            Process.Start(auth0LogoutUrl);
                            WaitMessageFromBrowser("pipe-csdesktop-logout");
                        }
                    }
                    catch (Exception ex)
                    {
                        // The logout failure is added to the original login error.
                        ErrorMessage += ExceptionToString(ex);
                    }
                }
            }
        }
    }
}
