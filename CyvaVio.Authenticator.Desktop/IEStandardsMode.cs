/*
 * Writes the browser emulation value for this executable into the current user's registry,
 * remembering what was there, and puts it back on revert. State is static, so every instance
 * shares one saved value, and RevertStandardsMode acts only after a successful SetStandardsMode.
 * Registry failures are swallowed.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace CyvaVio.Authenticator.Desktop
{
    internal class IEStandardsMode
    {
        /// <summary>
        /// Only the file name, without its folder, is the registry value name.
        /// </summary>
        private static readonly string thisExe =
            Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);

        /// <summary>
        /// Becomes true only after SetValue succeeds.
        /// </summary>
        private static bool standardsModeSet;
        private static object previousRegistryValue;

        public void SetStandardsMode()
        {
            // A second call does not overwrite previousRegistryValue with the value that was just
            // written.
            if (standardsModeSet == false)
                try
                {
                    // Creates the key when it is missing, and opens it for writing.
                    using (RegistryKey key =
                        Registry.CurrentUser.CreateSubKey(Constants.IEStandardsRegistryKey)
                    )
                    {
                        // Set affects only our desktop app
                        previousRegistryValue = key.GetValue(thisExe);
                        // Written as a DWord holding 9999.
                        key.SetValue(thisExe, Constants.IE9StandardsRegistryValue, RegistryValueKind.DWord);
                    }

                    standardsModeSet = true;
                }
                catch (Exception)
                {
                }
        }

        public void RevertStandardsMode()
        {
            if (standardsModeSet)
                try
                {
                    // Cleared before touching the registry, so a failed revert is not retried.
                    standardsModeSet = false;
                    using (RegistryKey key =
                        Registry.CurrentUser.OpenSubKey(Constants.IEStandardsRegistryKey, true)
                    )
                    {
                        // A null saved value means none existed before, so deleting restores that
                        // state.
                        if (previousRegistryValue != null)
                            key.SetValue(thisExe, previousRegistryValue);
                        else
                            key.DeleteValue(thisExe);

                        previousRegistryValue = null;
                    }
                }
                catch (Exception)
                {
                }
        }
    }
}
