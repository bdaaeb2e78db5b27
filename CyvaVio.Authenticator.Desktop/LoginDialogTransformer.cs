/*
 * Lays out the login dialog for one status. The constructor picks the status image and button
 * text. UpdateDialog sets the title, then stacks the image, status label, sign-in button, message
 * label and links downward from the bottom of the logo. Each control's text comes from a switch on
 * the status, and an empty text or null image hides that control. The static UpdateDialog builds a
 * transformer that is used once; SetFocusingMode is separate and only toggles tab stops.
 */
using System.Drawing;
using System.Windows.Forms;
using CyvaVio.Authenticator.Desktop.Properties;

namespace CyvaVio.Authenticator.Desktop
{
    /// <summary>
    /// Helper class for configuring dialog elements.
    /// </summary>
    internal class LoginDialogTransformer
    {
        private LoginDialog dialog;
        private DialogStatus status;
        private Bitmap statusImage;
        private string buttonText;

        /// <summary>
        /// Vertical gap in pixels between text controls; imageVertSpacing is the gap above and
        /// below the status image.
        /// </summary>
        private const int textVertSpacing = 24;
        private const int imageVertSpacing = 32;
        private readonly bool _isOfflineVisible;

        public static void UpdateDialog(LoginDialog dialog, DialogStatus status, bool isOfflineVisible)
        {
            new LoginDialogTransformer(dialog, status, isOfflineVisible).UpdateDialog();
        }

        private LoginDialogTransformer(LoginDialog loginDialog, DialogStatus newStatus,bool isOfflineVisible)
        {
            dialog = loginDialog;
            status = newStatus;
            statusImage = GetStatusImage(newStatus);
            buttonText = GetButtonText(newStatus);
            _isOfflineVisible = isOfflineVisible;
        }

        /// <summary>
        /// Changes only TabStop on the four links and leaves their visibility and layout alone.
        /// </summary>
        public static void SetFocusingMode(LoginDialog dialog, bool isFocusable)
        {
            dialog.HelpLink.TabStop = isFocusable;
            dialog.StatusLink.TabStop = isFocusable;
            dialog.linkDetails.TabStop = isFocusable;
            dialog.linkOfflineMode.TabStop = isFocusable;
        }

        /// <summary>
        /// Order matters: the button, message and links steps read the status label's location and
        /// height, and the links step reads the message label's visibility. So the status label
        /// must be placed first.
        /// </summary>
        private void UpdateDialog()
        {
            ConfigureCaption();
            ConfigureStatusPictureBox();
            ConfigureStatusLabel();
            ConfigureSignInButton();
            ConfigureMessageLabel();
            ConfigureLinksBlock();
        }

        private void ConfigureCaption()
        {
            // Both signed-out statuses title the dialog Sign Out; every other status titles it
            // Sign In.
            string preCaption = (status == DialogStatus.SignedOut || status == DialogStatus.SignedOutInactivity)
                ? "Sign Out"
                : "Sign In";

            dialog.Text = preCaption + " | Firm ID: " + Configure.firmId;

            EnvironmentEnum currentEnvironment = Manager.GetEnvironmentViaUrl(Configure.Url);

            // Non-production environments add the environment and URL to the title.
            if (Manager.IsNonProdEnvironment(currentEnvironment))
            {
                dialog.Text += string.Format(" | {0}: {1}", currentEnvironment, Configure.Url);
            }
        }

        private void ConfigureStatusPictureBox()
        {
            PictureBox picBox = dialog.StatusPictureBox;

            picBox.Image = statusImage;
            // A null image hides the box, and the status label then skips the image offset.
            picBox.Visible = (statusImage != null);

            // The image sits imageVertSpacing below the logo: with the logo bottom at Y 70 it
            // lands at Y 102.
            Point point = AlignPoint();
            point.Y += imageVertSpacing;

            picBox.Location = point;
            picBox.SizeMode = PictureBoxSizeMode.AutoSize;
        }

        private void ConfigureStatusLabel()
        {
            LinkLabel label = dialog.StatusLabel;
            string text = GetStatusText(status);

            label.Text = text;
            label.Visible = !string.IsNullOrEmpty(text);

            Point point = AlignPoint();
            point.Y += textVertSpacing;

            if (statusImage != null)
            {
                // With the logo bottom at Y 70 and a 48-pixel image, the label lands at 70 + 24 +
                // 48 + 32 = 174, below the image.
                point.Y += statusImage.Height + imageVertSpacing;
            }

            label.Location = point;

            int pos = text.IndexOf("Details");
            // Only a "Details" found after the first character narrows the link area to that word;
            // otherwise the label keeps its current link area.
            if (pos > 0)
            {
                label.LinkArea = new LinkArea(pos, "Details".Length);
            }
        }

        private void ConfigureSignInButton()
        {
            var button = dialog.SignInButton;

            button.Text = buttonText;
            button.Visible = !string.IsNullOrEmpty(buttonText);

            Point point = dialog.StatusLabel.Location;
            // The button's Y is the label's Y plus 24 plus the label's height. It becomes the
            // active control even when the status has no button text and it is hidden.
            point.Y += textVertSpacing + dialog.StatusLabel.Height;

            button.Location = point;
            button.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            dialog.ActiveControl = button;
        }

        private void ConfigureMessageLabel()
        {
            var label = dialog.MessageLinkLabel;

            label.Text = GetMessageText(status);
            label.Visible = !string.IsNullOrEmpty(label.Text);

            if (label.Visible)
            {
                // Uses the same position as the button. No status has both button text and message
                // text, so the two never overlap.
                Point point = dialog.StatusLabel.Location;
                point.Y += dialog.StatusLabel.Height + textVertSpacing;
                label.Location = point;

                if (status == DialogStatus.OfflineLogin)
                {
                    // Offline text gets a fixed 100-pixel height instead of autosizing, and an
                    // empty link area so none of it is clickable.
                    label.Height = 100;
                    label.AutoSize = false;
                    label.LinkArea = new LinkArea(0, 0);
                }
            }
        }

        private void ConfigureLinksBlock()
        {
            Point point = dialog.StatusLabel.Location;
            // Starts at the status label's bottom and adds the height and gap of the button and of
            // the message label when each is shown, matching how they were placed.
            point.Y += dialog.StatusLabel.Height; 

            if (!string.IsNullOrEmpty(buttonText))
            {
                point.Y += dialog.SignInButton.Height + textVertSpacing;
            }

            if (dialog.MessageLinkLabel.Visible)
            {
                point.Y += dialog.MessageLinkLabel.Height + textVertSpacing;
            }

            // The details link needs an error status and a non-empty dialog error message. The
            // offline link needs an error status and the isOfflineVisible flag.
            bool isLinkDetailsVisible = !string.IsNullOrEmpty(dialog.ErrorMessage) && status == DialogStatus.AuthenticationError;
            bool isLinkOfflineVisible = status == DialogStatus.AuthenticationError && _isOfflineVisible;

            dialog.linkDetails.Visible = isLinkDetailsVisible;
            dialog.linkOfflineMode.Visible = isLinkOfflineVisible;

            point.Y += textVertSpacing;

            if (isLinkDetailsVisible) 
            {
                dialog.linkDetails.Location = point;
                // Stacked links are spaced 3 pixels apart.
                point.Y += dialog.linkDetails.Height + 3;
            }

            if (isLinkOfflineVisible)
            {
                dialog.linkOfflineMode.Location = point;
                point.Y += dialog.linkOfflineMode.Height + 3;
            }

            dialog.StatusLink.Location = point;
            point.Y += dialog.StatusLink.Height + 3;

            dialog.HelpLink.Location = point;
            // The status and help links are hidden only in offline mode.
            dialog.StatusLink.Visible = dialog.HelpLink.Visible = (status != DialogStatus.OfflineLogin);
        }

        private Point AlignPoint()
        {
            Point point = dialog.LogoBox.Location;
            point.Y += dialog.LogoBox.Height;
            return point;
        }

        private static string GetStatusText(DialogStatus status)
        {
            // Unlisted statuses get empty text, which hides the status label.
            switch (status)
            {
                case DialogStatus.NotStarted:               return "Let's get started";
                case DialogStatus.PendingAuthentication:    return "Opening sign-in page";
                case DialogStatus.AuthenticationSuccessful: return "You're signed in";
                case DialogStatus.AuthenticationError:      return "Something went wrong";
                case DialogStatus.SignedOut:                return "You're signed out";
                case DialogStatus.SignedOutInactivity:      return "You've been signed out\ndue to inactivity";
                case DialogStatus.OfflineLogin:             return "You’re working offline";
                case DialogStatus.PendingAuthenticationVO:  return "Just a moment...";
                default:                                    return "";
            }
        }

        private static string GetButtonText(DialogStatus status)
        {
            // Only statuses that invite a new attempt get button text; empty text hides the
            // button.
            switch (status)
            {
                case DialogStatus.NotStarted:               return "Sign in";
                case DialogStatus.AuthenticationError:      return "Try again";
                case DialogStatus.SignedOut:
                case DialogStatus.SignedOutInactivity:      return "Sign back in";
                default:                                    return "";
            }
        }

        private static string GetMessageText(DialogStatus status) 
        {
            string fullText = "";
            switch (status)
            {
                case DialogStatus.PendingAuthentication:
                   fullText = "Continue in your default web\nbrowser. Not opening? Try again";
                    break;

                case DialogStatus.OfflineLogin:
                    fullText = $"{Configure.applicationName} data is stored and saved locally, but any action that requires an internet connection won’t work.";
                    break;
            }

            return fullText;
        }

        private static Bitmap GetStatusImage(DialogStatus status)
        {

            // Pending statuses show the sync image, success and offline show the check, and errors
            // show the alert. Other statuses get null and no image.
            switch (status)
            {
                case DialogStatus.PendingAuthentication:
                case DialogStatus.PendingAuthenticationVO:      return Resources.a_sync;
                case DialogStatus.AuthenticationSuccessful:
                case DialogStatus.OfflineLogin:                 return Resources.a_check;
                case DialogStatus.AuthenticationError:          return Resources.a_alert;
                default:                                        return null;
            }
        }
    }
}
