/*
 * Derives a per-machine Guid by SHA-1 hashing the Windows OS serial number read through WMI,
 * returning the empty Guid if anything fails.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace CyvaVio.Authenticator.Desktop
{
    static class MachineGuid
    {
        public static Guid Get()
        {
            var guid = new Guid();
            // Any exception, such as WMI being unavailable or a null serial reaching GetBytes, is
            // swallowed and leaves guid empty.
            try
            {
                using (var managementObject = new ManagementObject("Win32_OperatingSystem=@"))
                    guid = ToGuid(managementObject["SerialNumber"] as string);
            }
            catch (Exception)
            {
                // ignored
            }
            return guid;

        }
        static Guid ToGuid(string src)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(src);
            byte[] hashBytes;
            // SHA-1 gives 20 bytes, and only the first 16 are kept because the Guid constructor
            // needs exactly 16.
            using (var sha1 = new SHA1CryptoServiceProvider())
                hashBytes = sha1.ComputeHash(bytes);

            //128 Bit only!
            Array.Resize(ref hashBytes, 16);
            return new Guid(hashBytes);
        }
    }
}
