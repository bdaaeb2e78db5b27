/*
 * Tests the sign-in dialog's layout for each status, the offline password dialog, and the password
 * generator that works per firm and per day. WinForms forms need a single-threaded apartment, so
 * each form test runs on a new STA thread through OnSta, and assertion failures thrown there are
 * raised again on the test thread. The firm id and application name are set on the static
 * Configure first, and the caption is checked to carry that firm id.
 */
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using CyvaVio.Authenticator.Desktop;
using CyvaVio.Authenticator.Desktop.PasswordGenerator;
using Xunit;
using DesktopConfigure = CyvaVio.Authenticator.Desktop.Configure;

namespace Security.Tests
{
    public class LoginDialogTests
    {
        private const string FirmId = "F123";

        /// <summary>
        /// Runs the form code on its own STA thread and passes on what it throws.
        /// </summary>
        private static void OnSta(Action action)
        {
            // The worker thread records the exception; ExceptionDispatchInfo keeps its original
            // stack trace when it is thrown again here.
            ExceptionDispatchInfo failure = null;
            var thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e); }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Joining first means that failure has been written before it is read.
            thread.Join();
            failure?.Throw();
        }

        /// <summary>
        /// Columns: status, caption prefix, status text, button text, and whether the details link,
        /// the offline link and the status and help links are shown. An empty button text means the
        /// button is hidden.
        /// </summary>
        [Theory]
        [InlineData(DialogStatus.NotStarted, "Sign In", "Let's get started", "Sign in", false, false, true)]
        [InlineData(DialogStatus.PendingAuthentication, "Sign In", "Opening sign-in page", "", false, false, true)]
        [InlineData(DialogStatus.PendingAuthenticationVO, "Sign In", "Just a moment...", "", false, false, true)]
        [InlineData(DialogStatus.AuthenticationSuccessful, "Sign In", "You're signed in", "", false, false, true)]
        [InlineData(DialogStatus.AuthenticationError, "Sign In", "Something went wrong", "Try again", true, true, true)]
        [InlineData(DialogStatus.SignedOut, "Sign Out", "You're signed out", "Sign back in", false, false, true)]
        [InlineData(DialogStatus.SignedOutInactivity, "Sign Out", "You've been signed out\ndue to inactivity", "Sign back in", false, false, true)]
        [InlineData(DialogStatus.OfflineLogin, "Sign In", "You’re working offline", "", false, false, false)]
        internal void EachStatusSetsTheDialog(DialogStatus status, string caption, string statusText, string buttonText,
            bool details, bool offline, bool statusAndHelp)
        {
            DesktopConfigure.firmId = FirmId;
            DesktopConfigure.applicationName = "Migration";
            OnSta(() =>
            {
                // ErrorMessage is set so that the error status has text to show.
                using (var dialog = new LoginDialog { ErrorMessage = "The service did not answer." })
                {
                    // Show creates the window before UpdateDialog changes it.
                    dialog.Show();
                    LoginDialogTransformer.UpdateDialog(dialog, status, true);

                    Assert.StartsWith(caption + " | Firm ID: " + FirmId, dialog.Text);
                    Assert.Equal(statusText, dialog.StatusLabel.Text);
                    Assert.Equal(buttonText, dialog.SignInButton.Text);
                    Assert.Equal(buttonText != "", dialog.SignInButton.Visible);
                    Assert.Equal(details, dialog.linkDetails.Visible);
                    Assert.Equal(offline, dialog.linkOfflineMode.Visible);
                    Assert.Equal(statusAndHelp, dialog.StatusLink.Visible);
                    Assert.Equal(statusAndHelp, dialog.HelpLink.Visible);
                    // The web view stays hidden in every status.
                    Assert.False(dialog.WebView.Visible);
                }
            });
        }

        [Theory]
        [InlineData("generated", DialogResult.OK, null)]
        [InlineData("", DialogResult.None, "Enter a password to continue.")]
        [InlineData("other firm", DialogResult.None, "Password not recognized. Please try again.")]
        public void OfflineDialogChecksThePassword(string typed, DialogResult result, string error)
        {
            // "generated" is today's password for F123; "other firm" is a valid password for F999
            // that must fail for F123; "" is typed as it is.
            string password = typed == "generated" ? Generator.GeneratePassword(FirmId)
                : typed == "other firm" ? Generator.GeneratePassword("F999") : typed;
            OnSta(() =>
            {
                using (var dialog = new OfflinePasswordInputDialog("Migration", FirmId))
                {
                    dialog.Show();
                    // The input box and the error label are private fields, reached by reflection
                    // through Field.
                    Field<TextBox>(dialog, "PasswordInputBox").Text = password;
                    dialog.ContinueButton.PerformClick();

                    // DialogResult.None means the dialog stays open after a rejected password.
                    Assert.Equal(result, dialog.DialogResult);
                    if (error != null)
                    {
                        Assert.Equal(error, Field<Label>(dialog, "ErrorLabel").Text);
                        Assert.True(Field<Label>(dialog, "ErrorLabel").Visible);
                    }
                }
            });
        }

        [Fact]
        public void PasswordIsPerFirmAndDay()
        {
            string today = Generator.GeneratePassword(FirmId);

            // Two groups of four characters, from 2–9 and letters without I, L and O.
            Assert.Matches("^[2-9A-HJKMNP-Z]{4}-[2-9A-HJKMNP-Z]{4}$", today);
            // Validation ignores the dash and letter case, and trims and ignores the case of the
            // firm id.
            Assert.True(Generator.ValidatePassword(today.Replace("-", "").ToLowerInvariant(), " f123 "));
            // Yesterday's password is still accepted, but one from two days ago is not.
            Assert.True(Generator.ValidatePassword(Generator.GeneratePassword(FirmId, DateTime.UtcNow.AddDays(-1)), FirmId));
            Assert.False(Generator.ValidatePassword(Generator.GeneratePassword(FirmId, DateTime.UtcNow.AddDays(-2)), FirmId));
            Assert.False(Generator.ValidatePassword(today, "F124"));
            // An empty firm id accepts no password.
            Assert.False(Generator.ValidatePassword(today, ""));
        }

        /// <summary>
        /// Reads a private instance field; a wrong name makes GetField return null, and the call
        /// then fails with NullReferenceException.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }
    }
}
