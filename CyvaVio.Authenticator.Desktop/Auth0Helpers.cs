/*
 * Creates the values for an OAuth PKCE exchange: a random code verifier and its SHA-256 challenge,
 * both as unpadded base64url text. It also decodes base64url segments, such as JWT parts, back to
 * UTF-8 text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CyvaVio.Authenticator.Desktop
{
    internal static class Auth0Helpers
    {
        public static string GenerateCodeVerifier()
        {
            byte[] randomBuffer = new byte[32];

            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomBuffer);
            }

            // 32 random bytes give 44 base64 characters ending in one '='. Swapping '+' and '/'
            // for '-' and '_' and dropping the '=' leaves a 43-character base64url string.
            return Convert.ToBase64String(randomBuffer).Replace('+', '-').Replace('/', '_').Replace("=", "");
        }

        public static string GetCodeChallenge(string codeVerifier)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] challengeBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(codeVerifier));
                // The 32-byte digest is encoded the same way, so the challenge is also 43
                // characters long.
                return Convert.ToBase64String(challengeBytes).Replace('+', '-').Replace('/', '_').Replace("=", "");
            }
        }

        public static string DecodeBase64(string s)
        {
            // Workaround for JWT being "url safe base64 encoding", not regular
            s = s.Replace('-', '+');
            s = s.Replace('_', '/');

            // Puts back the padding that base64url drops: a 10-character input has remainder 2 and
            // gets "==". Input that is not valid base64 makes Convert.FromBase64String throw a
            // FormatException.
            if (s.Length % 4 != 0)
            {
                s += new string('=', 4 - (s.Length % 4));
            }

            return Encoding.UTF8.GetString(Convert.FromBase64String(s));
        }
    }
}
