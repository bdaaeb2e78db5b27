// Stand-in for the WebView2 control on this machine: the real one needs Windows' Edge runtime.
// It shows an empty area and navigates through the stand-in CoreWebView2, which requests each
// address over HTTP and raises the navigation events that the control passes on. It holds only
// the members that the code and its Designer use.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    /// <summary>
    /// The browser control: its CoreWebView2 is made by EnsureCoreWebView2Async, and its events
    /// are raised on the control's thread.
    /// </summary>
    public class WebView2 : Control, ISupportInitialize
    {
        public WebView2()
        {
            BackColor = Color.White;
        }

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>
        /// Null until the control is initialized.
        /// </summary>
        [Browsable(false)]
        public CoreWebView2 CoreWebView2 { get; private set; }

        public Color DefaultBackgroundColor
        {
            get { return BackColor; }
            set { BackColor = value; }
        }

        /// <summary>
        /// Kept as set; the stand-in has no browser environment to create.
        /// </summary>
        public CoreWebView2CreationProperties CreationProperties { get; set; }

        /// <summary>
        /// Kept as set; the stand-in shows no page to drop on or to zoom.
        /// </summary>
        public bool AllowExternalDrop { get; set; } = true;

        public double ZoomFactor { get; set; } = 1.0;

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (CoreWebView2 == null)
            {
                CoreWebView2 = new CoreWebView2(OnControlThread);
                CoreWebView2.NavigationStarting += (sender, e) => NavigationStarting?.Invoke(this, e);
                CoreWebView2.NavigationCompleted += (sender, e) => NavigationCompleted?.Invoke(this, e);
            }
            return Task.FromResult(true);
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CoreWebView2?.Close();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs an event on the control's thread and waits for it, as the real control raises
        /// its events there. A hidden control may have no window yet: then the window of the
        /// form it is on is used, and without any it runs where it is.
        /// </summary>
        private void OnControlThread(Action action)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(nameof(WebView2));
            }
            Control owner = this;
            while (owner != null && !owner.IsHandleCreated)
            {
                owner = owner.Parent;
            }
            if (owner != null && owner.InvokeRequired)
            {
                owner.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }

    /// <summary>
    /// Settings for creating the browser environment; the stand-in ignores them.
    /// </summary>
    public class CoreWebView2CreationProperties
    {
    }
}
