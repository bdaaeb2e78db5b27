// Stand-in for the WebView2 control on this machine: the event arguments of its navigation events
// and of its initialization, with the members of the real ones that the code reads.
using System;

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>
    /// A navigation about to start; setting Cancel stops it.
    /// </summary>
    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri, bool isRedirected, ulong navigationId)
        {
            Uri = uri;
            IsRedirected = isRedirected;
            NavigationId = navigationId;
        }

        public string Uri { get; }

        public bool Cancel { get; set; }

        public bool IsRedirected { get; }

        public ulong NavigationId { get; }
    }

    /// <summary>
    /// A navigation that has ended, with its page or without (cancelled, failed).
    /// </summary>
    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess, int httpStatusCode, ulong navigationId)
        {
            IsSuccess = isSuccess;
            HttpStatusCode = httpStatusCode;
            NavigationId = navigationId;
        }

        public bool IsSuccess { get; }

        public int HttpStatusCode { get; }

        public ulong NavigationId { get; }
    }

    /// <summary>
    /// The end of the control's initialization.
    /// </summary>
    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        public CoreWebView2InitializationCompletedEventArgs(Exception ex = null)
        {
            InitializationException = ex;
        }

        public bool IsSuccess => InitializationException == null;

        public Exception InitializationException { get; }
    }

    /// <summary>
    /// The browser environment; the stand-in has one kind only, so the control takes null.
    /// </summary>
    public sealed class CoreWebView2Environment
    {
        private CoreWebView2Environment()
        {
        }
    }

    /// <summary>
    /// Options for the browser behind one control; the stand-in takes null.
    /// </summary>
    public class CoreWebView2ControllerOptions
    {
        private CoreWebView2ControllerOptions()
        {
        }
    }
}
