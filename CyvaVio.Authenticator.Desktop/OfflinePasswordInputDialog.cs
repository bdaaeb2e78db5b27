/*
 * Collects a temporary password for a named application and firm. ContinueButton_Click checks the
 * typed text against the firm ID with PasswordGenerator.Generator.ValidatePassword; a match stores
 * it in Password and closes with DialogResult.OK. A mismatch shows the error controls and sets
 * isPasswordInvalid, which OnPaint reads to frame the input box in red.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CyvaVio.Authenticator.Desktop
{
    public partial class OfflinePasswordInputDialog : Form
    {
        public string ApplicationName { get; private set; }
        public string FirmId { get; private set; }
        public string Password { get; private set; }
        /// <summary>
        /// Stays set until the next Continue click re-validates.
        /// </summary>
        private bool isPasswordInvalid;

        public OfflinePasswordInputDialog(string appName, string firmId)
        {
            if (String.IsNullOrEmpty(appName) || String.IsNullOrEmpty(firmId))
            {
                throw new System.ArgumentNullException("ApplicationName or FirmId is empty.");
            }

            this.ApplicationName = appName;
            this.FirmId = firmId;

            InitializeComponent();

            AppNameLabel.MaximumSize = new Size(400, 110);
            // MaximumSize above makes the auto-sized label wrap long names within 400 pixels.
            AppNameLabel.Text = "Enter temporary password for \n" + ApplicationName;

            // Sets FirmID text and back button
            this.Text = "Sign In | Firm ID: " + this.FirmId;
            BackLink.Text = "← Back";

            this.isPasswordInvalid = false;
        }

        private void ContinueButton_Click(object sender, EventArgs e)
        {
            Password = PasswordInputBox.Text;
            // Empty input is still validated; emptiness only picks the error wording below.
            bool passwordEmpty = String.IsNullOrEmpty(Password);
            this.isPasswordInvalid = !PasswordGenerator.Generator.ValidatePassword(Password, FirmId);

            if (this.isPasswordInvalid == false)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                ErrorLabel.Text = passwordEmpty ? "Enter a password to continue." : "Password not recognized. Please try again.";
                ErrorIconBox.Show();
                ErrorLabel.Show();

                PasswordInputBox.Focus();

                // Forces a repaint so OnPaint draws the red frame.
                this.Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            if (!this.isPasswordInvalid)
            {
                return;
            }

            // With the designer bounds (36, 239, 326, 35), this becomes (34, 237, 329, 38), so the
            // frame sits two pixels outside the box on each side.
            Rectangle rect = this.PasswordInputBox.Bounds;
            rect.X -= 2;
            rect.Y -= 2;
            rect.Width += 3;
            rect.Height += 3;
            using (Pen p = new Pen(Color.Red, 1))
                pevent.Graphics.DrawRectangle(p, rect);
        }

        private void BackLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // DialogResult stays unset, so a ShowDialog caller gets Cancel.
            this.Close();
        }
    }
}
