using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Threading;
using System.Windows.Forms;

namespace CyvaVio.Authenticator.Desktop
{
    /// <summary>
    /// Drives the embedded WebView2 control through one sign-in or logout: it navigates the
    /// control to the identity provider and waits for the provider to send it to the redirect
    /// address, which is cancelled and returned instead of being shown.
    /// </summary>
    public class WebViewManager
    {
        private static readonly Log log = new Log(typeof(WebViewManager));

        private readonly WebView2 _webView;
        private readonly string _scheme;

        /// <summary>
        /// The control must belong to a window whose thread runs a message loop, because every
        /// call on it is made on that thread.
        /// </summary>
        public WebViewManager(WebView2 webView, string scheme)
        {
            _webView = webView ?? throw new ArgumentNullException(nameof(webView));
            _scheme = scheme;
        }

        /// <summary>
        /// Navigates to url and returns the whole address that the page sends the control to at
        /// redirectUri (its code and state included). With skipVisualization the control stays
        /// hidden; otherwise it is shown while the page is there. After Configure's
        /// OnlineTimeoutSeconds, when the control cannot navigate, or once cancelToken is
        /// cancelled, the result is empty. Must not be called on the control's own thread, which
        /// it waits for.
        /// </summary>
        public string WaitMessageFromWebView(string url, string redirectUri, bool skipVisualization, CancellationToken cancelToken)
        {
            string message = string.Empty;

            // Disposed on the control's thread once the handlers are gone, since a late
            // navigation may still set it until then.
            var received = new ManualResetEventSlim(false);

            EventHandler<CoreWebView2NavigationStartingEventArgs> navigationStarting = (sender, e) =>
            {
                if (e.Uri.StartsWith(redirectUri, StringComparison.OrdinalIgnoreCase))
                {
                    e.Cancel = true;
                    message = e.Uri;
                    received.Set();
                }
                else if (HasCustomScheme(e.Uri))
                {
                    // Another address in the product's own scheme has nothing to show.
                    e.Cancel = true;
                }
            };

            EventHandler<CoreWebView2NavigationCompletedEventArgs> navigationCompleted = (sender, e) =>
            {
                if (!skipVisualization && !received.IsSet)
                {
                    _webView.Visible = true;
                }
            };

            OnControlThread(async () =>
            {
                try
                {
                    if (skipVisualization)
                    {
                        _webView.Visible = false;
                    }
                    await _webView.EnsureCoreWebView2Async(null);
                    _webView.NavigationStarting += navigationStarting;
                    _webView.NavigationCompleted += navigationCompleted;
                    _webView.CoreWebView2.Navigate(url);
                }
                catch (Exception ex)
                {
                    log.LogError("The embedded browser could not navigate: " + ex.Message);
                    received.Set();
                }
            });

            TimeSpan timeout = TimeSpan.FromSeconds(Math.Max(1, Configure.OnlineTimeoutSeconds));
            if (WaitHandle.WaitAny(new[] { received.WaitHandle, cancelToken.WaitHandle }, timeout) == WaitHandle.WaitTimeout)
            {
                log.LogError(string.Format("No redirect to {0} within {1} seconds", redirectUri, timeout.TotalSeconds));
            }

            OnControlThread(() =>
            {
                _webView.NavigationStarting -= navigationStarting;
                _webView.NavigationCompleted -= navigationCompleted;
                _webView.Visible = false;
                received.Dispose();
            });

            return message;
        }

        private bool HasCustomScheme(string address)
        {
            return address.StartsWith(_scheme + ":", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs the action on the control's thread without waiting for it. A control kept hidden
        /// may have no window of its own yet; then the window of the form it is on is used.
        /// </summary>
        private void OnControlThread(Action action)
        {
            if (_webView.IsDisposed)
            {
                return;
            }
            Control owner = _webView;
            while (owner != null && !owner.IsHandleCreated)
            {
                owner = owner.Parent;
            }
            if (owner != null && owner.InvokeRequired)
            {
                owner.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
