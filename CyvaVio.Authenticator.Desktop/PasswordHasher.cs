/*
 * Stores a PBKDF2 hash of a user's password in UserData under "password-hash:<username>" and later
 * checks a typed password against that stored hash.
 */
using System.Security.Cryptography;

namespace CyvaVio.Authenticator.Desktop
{
    internal class PasswordHasher
    {
        private UserData userData;

        public PasswordHasher(UserData userData)
        {
            this.userData = userData;
        }

        public void SavePassword(string username, string password)
        {
            // An empty username or password is skipped without notice, so any earlier hash for the
            // user stays in place.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return;
            }

            var hashedPassword = PBKDF2.HashPassword(password);
            var userKey = "password-hash" + ":" + username;

            userData.Set(userKey, hashedPassword);
        }

        public bool VerifySavedPassword(string username, string password)
        {
            var userKey = "password-hash" + ":" + username;
            var hashedPassword = userData.Get(userKey);
            // With no stored hash the check fails. Past this point PBKDF2.Verify throws for an
            // empty password.
            if (string.IsNullOrEmpty(hashedPassword))
            {
                return false;
            }

            return PBKDF2.Verify(password, hashedPassword);
        }
    }
}
