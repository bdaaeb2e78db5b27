/*
 * Hashes secrets with PBKDF2 into a self-describing "hash|salt|iterations" string and checks a
 * secret against such a string. HashPassword draws a fresh random salt on every call, so the same
 * input never gives the same text twice. Checks must therefore go through Verify, which reads the
 * salt and iteration count back out of the string and derives a key of the stored length.
 */
using System;
using System.Security.Cryptography;

namespace CyvaVio.Authenticator.Desktop
{
    internal static class PBKDF2
    {
        private const int DefaultIterationCount = 100000; // 0x186A0
        private const int DefaultSaltSize = 32; // 0x00000020
        /// <summary>
        /// 20 bytes is the output size of HMAC-SHA1, which these Rfc2898DeriveBytes constructors
        /// use by default.
        /// </summary>
        private const int DefaultHashLength = 20; // 0x00000014
        private const char Delimiter = '|';

        private static readonly Log log = new Log(typeof(PBKDF2));

        public static string HashPassword(string password)
        {
            // Empty input throws instead of being hashed.
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("password");
            }

            // This constructor makes the 32-byte random salt itself, and pbkdf2.Salt reads it back
            // below.
            var pbkdf2 = new Rfc2898DeriveBytes(password, DefaultSaltSize, DefaultIterationCount);

            // All three parts are base64, which never contains '|', so Verify can split on the
            // delimiter. The iteration count is stored as the 4 bytes BitConverter gives for the
            // int.
            return 
                Convert.ToBase64String(pbkdf2.GetBytes(DefaultHashLength))
                + Delimiter
                + Convert.ToBase64String(pbkdf2.Salt)
                + Delimiter
                + Convert.ToBase64String(BitConverter.GetBytes(pbkdf2.IterationCount));
        }

        public static bool Verify(string password, string hashedPassword)
        {
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("password");
            }

            // An empty stored value is only logged and treated as a mismatch, unlike an empty
            // password, which throws.
            if (string.IsNullOrEmpty(hashedPassword))
            {
                log.LogError("Verify IsNullOrEmpty, return false");
                return false;
            }

            var split = hashedPassword.Split(Delimiter);

            // Parts after the third are ignored. Malformed base64 in any part, or an iteration
            // part shorter than 4 bytes, throws from the conversions below instead of returning
            // false.
            if (split.Length < 3)
            {
                log.LogError($"Verify hashedPassword.Split = {split.Length}, return false");
                return false;
            }

            var hashedBytes = Convert.FromBase64String(split[0]);
            var hashedSalt = Convert.FromBase64String(split[1]);
            var hashedIterations = BitConverter.ToInt32(Convert.FromBase64String(split[2]), 0);

            if (hashedBytes.Length == 0 || hashedSalt.Length == 0 || hashedIterations <= 0)
            {
                log.LogError($"Verify hashedBytes.Length = {hashedBytes.Length}, hashedSalt.Length = {hashedSalt.Length}, hashedIterations = {hashedIterations}, return false");
                return false;
            }

            var pbkdf2 = new Rfc2898DeriveBytes(password, hashedSalt, hashedIterations);
            // Deriving as many bytes as were stored lets strings written with another hash length
            // still verify.
            var testBytes = pbkdf2.GetBytes(hashedBytes.Length);

            return Compare(testBytes, hashedBytes);
        }

        /// <summary>
        /// Returns true only when both arrays have the same length and every byte matches; it stops
        /// at the first differing byte.
        /// </summary>
        private static bool Compare(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
            {
                return false;
            }

            for (var i = 0; i != a.Length; ++i)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
