// Stand-in for the WebView2 control on this machine: the real one needs Windows' Edge runtime.
// It renders nothing. It "navigates" by HTTP GET without following redirects, and raises
// NavigationStarting for each address in turn (the Location of every redirect, a custom-scheme
// one included, where a handler may cancel it) and NavigationCompleted at the end.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>
    /// The browser behind the control: navigation and its navigation events.
    /// </summary>
    public class CoreWebView2
    {
        private const int MaxRedirects = 20;
        private const int RequestTimeoutMilliseconds = 30000;

        private readonly Action<Action> _dispatch;
        private readonly CookieContainer _cookies = new CookieContainer();
        private long _navigationId;

        /// <summary>
        /// Events are raised through dispatch, which runs them on the control's thread.
        /// </summary>
        internal CoreWebView2(Action<Action> dispatch)
        {
            _dispatch = dispatch ?? (action => action());
        }

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>
        /// Starts a navigation and returns at once; a newer navigation silences an older one.
        /// </summary>
        public void Navigate(string uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            ulong id = (ulong)Interlocked.Increment(ref _navigationId);
            ThreadPool.QueueUserWorkItem(_ => Run(uri, id));
        }

        /// <summary>
        /// Stops raising events for the navigation under way.
        /// </summary>
        internal void Close()
        {
            Interlocked.Increment(ref _navigationId);
        }

        private bool IsCurrent(ulong id) => (ulong)Interlocked.Read(ref _navigationId) == id;

        private void Run(string uri, ulong id)
        {
            try
            {
                for (int hop = 0; hop <= MaxRedirects; hop++)
                {
                    var starting = new CoreWebView2NavigationStartingEventArgs(uri);
                    if (!Raise(id, () => NavigationStarting?.Invoke(this, starting)) || starting.Cancel)
                    {
                        Complete(id);
                        return;
                    }

                    if (!Uri.TryCreate(uri, UriKind.Absolute, out Uri address) ||
                        (address.Scheme != Uri.UriSchemeHttp && address.Scheme != Uri.UriSchemeHttps))
                    {
                        // No page behind an address in another scheme.
                        Complete(id);
                        return;
                    }

                    int status = Get(address, out string location);
                    if (status >= 300 && status <= 399 && !string.IsNullOrEmpty(location))
                    {
                        // An absolute Location is passed on as the server wrote it.
                        uri = Uri.TryCreate(location, UriKind.Absolute, out Uri absolute) ? location : new Uri(address, location).AbsoluteUri;
                        continue;
                    }

                    Complete(id);
                    return;
                }
                Complete(id);
            }
            catch (Exception)
            {
                Complete(id);
            }
        }

        private int Get(Uri address, out string location)
        {
            location = null;
            var request = (HttpWebRequest)WebRequest.Create(address);
            request.Method = "GET";
            request.AllowAutoRedirect = false;
            request.CookieContainer = _cookies;
            request.Timeout = RequestTimeoutMilliseconds;
            request.Accept = "text/html,*/*";
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse errorResponse)
            {
                response = errorResponse;
            }
            catch (WebException)
            {
                return 0;
            }

            using (response)
            {
                location = response.Headers[HttpResponseHeader.Location];
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    reader.ReadToEnd();
                }
                return (int)response.StatusCode;
            }
        }

        private void Complete(ulong id)
        {
            var completed = new CoreWebView2NavigationCompletedEventArgs();
            Raise(id, () => NavigationCompleted?.Invoke(this, completed));
        }

        /// <summary>
        /// False when a newer navigation has started, or the handler could not be run.
        /// </summary>
        private bool Raise(ulong id, Action raise)
        {
            if (!IsCurrent(id))
            {
                return false;
            }
            try
            {
                _dispatch(raise);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
