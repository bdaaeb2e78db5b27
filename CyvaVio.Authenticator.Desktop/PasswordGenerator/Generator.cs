using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace CyvaVio.Authenticator.Desktop.PasswordGenerator
{
    /// <summary>
    /// A firm's temporary password for working offline. The password is a keyed hash (HMAC-SHA256)
    /// of the firm id and a UTC date, shown as eight characters in two groups of four
    /// ("XXXX-XXXX"). A password made on one UTC day is accepted that day and the next, so one
    /// read out shortly before midnight still works.
    /// </summary>
    public static class Generator
    {
        /// <summary>
        /// No 0/O or 1/I/L, so a password read out over the phone is typed back correctly.
        /// </summary>
        private const string Alphabet = "23456789ABCDEFGHJKMNPQRSTUVWXYZ";
        private const int PasswordLength = 8;
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("CyvaVio.Authenticator.Desktop:OfflinePassword:v1");

        /// <summary>
        /// The password for the firm on the current UTC day.
        /// </summary>
        public static string GeneratePassword(string firmId)
        {
            return GeneratePassword(firmId, DateTime.UtcNow);
        }

        internal static string GeneratePassword(string firmId, DateTime utcDate)
        {
            if (string.IsNullOrWhiteSpace(firmId))
            {
                throw new ArgumentNullException(nameof(firmId));
            }

            string message = firmId.Trim().ToUpperInvariant() + "|" + utcDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            byte[] hash;
            using (var hmac = new HMACSHA256(Key))
            {
                hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(message));
            }

            var password = new StringBuilder();
            for (int i = 0; i < PasswordLength; i++)
            {
                if (i == PasswordLength / 2)
                {
                    password.Append('-');
                }
                password.Append(Alphabet[hash[i] % Alphabet.Length]);
            }
            return password.ToString();
        }

        /// <summary>
        /// True only for the firm's password of today or yesterday (UTC). Case, spaces and the
        /// dash are not significant; an empty password or firm id is never valid.
        /// </summary>
        public static bool ValidatePassword(string password, string firmId)
        {
            if (string.IsNullOrWhiteSpace(password) || string.IsNullOrWhiteSpace(firmId))
            {
                return false;
            }

            string typed = Normalize(password);
            DateTime today = DateTime.UtcNow.Date;
            return typed == Normalize(GeneratePassword(firmId, today))
                || typed == Normalize(GeneratePassword(firmId, today.AddDays(-1)));
        }

        private static string Normalize(string password)
        {
            var normalized = new StringBuilder();
            foreach (char c in password)
            {
                if (c != '-' && !char.IsWhiteSpace(c))
                {
                    normalized.Append(char.ToUpperInvariant(c));
                }
            }
            return normalized.ToString();
        }
    }
}
