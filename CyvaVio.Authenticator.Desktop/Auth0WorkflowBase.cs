/*
 * Holds the state shared by the login and logout workflows: base URI, service client, optional
 * embedded web view, callback and error text, tokens and a cancellation source. It also has the
 * helpers they use to wait for a browser reply and parse it. A workflow waits either on a named
 * pipe named after the login state or on the web view, and both waits are bound to CancelTokenSrc.
 * It then pulls query parameters out of the reply with ExtractParam. ExceptionToString turns
 * failures into the text that subclasses add to ErrorMessage.
 */
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CyvaVio.Authenticator.Desktop.Exceptions;
using CyvaVio.Authenticator.Desktop.SecurityAndAuthServices;

namespace CyvaVio.Authenticator.Desktop
{
    /// <summary>
    /// Shared state and helpers for the Auth0 login and logout workflows.
    /// </summary>
    public class Auth0WorkflowBase : IDisposable
    {
        protected SecurityServices securityServices;
        protected readonly WebView2 _webView;

        public string BaseUri { get; protected set; }

        public string CallbackMessage { get; protected set; }

        public string ErrorMessage { get; protected set; }

        /// <summary>
        /// Is this workflow task completed
        /// </summary>
        public virtual bool IsCompleted { get; protected set; }

        public string UDSLongToken { get; protected set; }

        public Auth0Tokens Auth0Tokens { get; protected set; }

        public CancellationTokenSource CancelTokenSrc { get; protected set; } = new CancellationTokenSource();

        public Auth0WorkflowBase(string baseUri, SecurityServices securityServices, WebView2 webView)
        {
            BaseUri = baseUri;
            this.securityServices = securityServices;
            _webView = webView;
        }

        /// <summary>
        /// Perform the workflow
        /// </summary>
        public virtual void Execute()
        {
        }

        /// <summary>
        /// Perform the workflow on a new task
        /// </summary>
        public virtual Task ExecuteAsync()
        {
            // Created and then started on the current task scheduler. The base Execute does
            // nothing, so only subclasses do any work.
            Task task = new Task(Execute);
            task.Start();
            return task;
        }

        /// <summary>
        /// Wait for the browser callback message on the named pipe given by the state
        /// </summary>
        protected string WaitMessageFromBrowser(string state)
        {
            if (string.IsNullOrEmpty(state))
            {
                throw new Exception("State is empty!");
            }

            // A cancelled wait returns an empty string rather than throwing.
            return new CallbackManager(state, CancelTokenSrc.Token).WaitForMessage();
        }

        /// <summary>
        /// Wait for the callback message from the embedded web view, until the workflow is
        /// cancelled
        /// </summary>
        protected string WaitMessageFromWebViewBrowser(WebView2 webView, string auth0URL, string redirectUri, bool skipVisualization)
        {
            // Throws OperationCanceledException if cancellation has already been requested, before
            // any navigation starts.
            CancelTokenSrc.Token.ThrowIfCancellationRequested();
            return new WebViewManager(webView, "com.cyvavio.csdesktop").WaitMessageFromWebView(auth0URL, redirectUri, skipVisualization, CancelTokenSrc.Token);
        }

        public static string ExtractParam(string src, string paramName)
        {
            // Group 2 is the value after name=, up to the next & or the end. For
            // "?a=1&state=abc&code=xyz" and "state" it gives "abc". The \b means "substate=abc"
            // does not match.
            return ExtractMatch(src, "\\b(" + paramName + "=)([^&]*)", 2);
        }

        public static string ExtractState(string auth0Url)
        {
            return ExtractParam(auth0Url, "state");
        }

        public static string ExtractCode(string browserMessage)
        {
            return ExtractParam(browserMessage, "code");
        }

        public static string ExtractMatch(string src, string rePattern, int groupIndex)
        {
            // Matching ignores case. When nothing matches, the requested group is missing or
            // empty, so an empty string results.
            GroupCollection groups = Regex.Match(src, rePattern, RegexOptions.IgnoreCase).Groups;
            if (groups.Count <= groupIndex)
            {
                return "";
            }
            return groups[groupIndex].Value;
        }

        public static string ExceptionToString(Exception ex)
        {
            if (ex is SecurityServiceException)
            {
                return ex.ToString();
            }
            return FormatException(ex);
        }

        private static string FormatException(Exception ex)
        {
            string result = "";
            // Walks from the outer exception inward, adding one "Error: message" line for each; an
            // exception with one inner exception gives two lines.
            for (; ex != null; ex = ex.InnerException)
            {
                result += "Error: " + ex.Message + "\n";
            }
            return result;
        }

        public void Dispose()
        {
            CancelTokenSrc.Dispose();
        }
    }
}
