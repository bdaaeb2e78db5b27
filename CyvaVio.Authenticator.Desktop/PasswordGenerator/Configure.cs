using System;
using System.Globalization;
using System.Windows.Forms;

namespace CyvaVio.Authenticator.Desktop.PasswordGenerator
{
    /// <summary>
    /// Entry point behind CyvaVio.Authenticator.Desktop.Configure.RunPasswordGenerator: shows the
    /// firm's temporary password so that it can be read out to a user who has to work offline.
    /// </summary>
    public static class Configure
    {
        public static void RunGenerator(string firmId)
        {
            if (string.IsNullOrWhiteSpace(firmId))
            {
                MessageBox.Show("A Firm ID is needed to make a temporary password.", "Temporary password", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string password = Generator.GeneratePassword(firmId);
            string validUntil = DateTime.UtcNow.Date.AddDays(1).ToString("d", CultureInfo.CurrentCulture);

            MessageBox.Show(
                "Temporary password for Firm ID " + firmId.Trim() + ":\n\n" + password + "\n\nValid through " + validUntil + " (UTC).",
                "Temporary password",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
    }
}
