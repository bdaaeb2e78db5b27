// Stand-in for the WebView2 control on this machine: the event arguments of its navigation events,
// with the members of the real ones that the code reads.
using System;

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>
    /// A navigation about to start; setting Cancel stops it.
    /// </summary>
    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// A navigation that has ended, with its page or without (cancelled, failed).
    /// </summary>
    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs()
        {
        }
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
}
