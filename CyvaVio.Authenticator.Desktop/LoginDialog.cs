using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;

namespace CyvaVio.Authenticator.Desktop
{
    /// <summary>
    /// The sign-in dialog. Manager drives it: it sets each state through LoginDialogTransformer,
    /// handles the sign-in button and the closing, and hands WebView to the sign-in workflow. The
    /// dialog itself only answers its links.
    /// </summary>
    public partial class LoginDialog : Form
    {
        /// <summary>
        /// Raised after the user entered a valid temporary password and the dialog switched to
        /// the offline state.
        /// </summary>
        public event EventHandler OfflineSignedIn;

        /// <summary>
        /// The last sign-in error, shown by the Details link. The link is visible only in the
        /// error state and only while this is set.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The embedded browser for the sign-in pages. It fills the dialog and stays hidden until
        /// a page is shown in it.
        /// </summary>
        public WebView2 WebView
        {
            get { return webView; }
        }

        public LoginDialog()
        {
            InitializeComponent();
        }

        private void linkDetails_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MessageBox.Show(this, ErrorMessage, "Details", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void linkOfflineMode_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (var offlineDialog = new OfflinePasswordInputDialog(Configure.applicationName ?? Constants.LoginDialog_Application_en_us, Configure.firmId))
            {
                if (offlineDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
            }

            LoginDialogTransformer.UpdateDialog(this, DialogStatus.OfflineLogin, Configure.OfflineModeAllowed);
            OfflineSignedIn?.Invoke(this, EventArgs.Empty);
        }

        private void StatusLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(Constants.OnlineStatusUrl);
        }

        private void HelpLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(Constants.OnlineHelpUrl);
        }
    }
}
