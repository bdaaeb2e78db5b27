using Microsoft.Win32;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace CyvaVio.Authenticator.Desktop
{
    /// <summary>
    /// Class checks browser handler registry key and file existance
    /// </summary>
    internal class BrowserHandlerRegistryChecker
    {
        private ConfigurationBundle Configure { get; }

        class RegistryKeyClass
        {
            public string KeyName { get; set; }
            public string ValueName { get; set; }
            public string Value { get; set; }
            public bool IsFilePath { get; set; }
        }

        private readonly System.Collections.Generic.List<RegistryKeyClass> registryKeys;

        public BrowserHandlerRegistryChecker(ConfigurationBundle configurationBundle)
        {
            // Each entry must exist and be non-empty; for the command entry, the executable it
            // names must also exist on disk.
            Configure = configurationBundle ?? throw new ArgumentNullException(nameof(configurationBundle));

            registryKeys = new System.Collections.Generic.List<RegistryKeyClass>()
            {
                new RegistryKeyClass
                {
                    KeyName = @"HKEY_LOCAL_MACHINE\Software\Classes\com.cyvavio.csdesktop",
                    ValueName = "" /*Default value*/,
                    Value = "URL:com.cyvavio.csdesktop",
                    IsFilePath = false
                },
                new RegistryKeyClass
                {
                    KeyName = @"HKEY_LOCAL_MACHINE\Software\Classes\com.cyvavio.csdesktop",
                    ValueName = "URL Protocol",
                    Value = "com.cyvavio.csdesktop",
                    IsFilePath = false
                },
                new RegistryKeyClass
                {
                    KeyName = @"HKEY_LOCAL_MACHINE\Software\Classes\com.cyvavio.csdesktop\shell\open\command",
                    ValueName = "" /*Default value*/,
                    Value = string.Empty,   //do not check registry value, check existance of file
                    IsFilePath = true
                },
            };
        }

        /// <summary>
        /// Method validates registry key existance and browser handler executable file presence.           
        /// </summary>
        public bool IsRegistryKeysAndBrowserHandlerFilePresent()
        {
            //---------------
            //Check Registry
            //---------------
            foreach (RegistryKeyClass registryKey in registryKeys)
            {
                // Reads the machine-wide class registration only; a registration made per user is
                // not seen and fails the check.
                object registryValue = Registry.GetValue(registryKey.KeyName, registryKey.ValueName, null);
                if (registryValue == null ||
                    string.IsNullOrEmpty(registryValue.ToString()) ||                         //check registry key content 
                    (registryKey.IsFilePath && !IsBrowserHandlerFullNameCorrect(registryValue.ToString()))) //check executable file presence
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Method validate and check if Browser Handler File is present
        /// </summary>
        /// <param name="registryValue"></param>
        /// <returns></returns>
        private bool IsBrowserHandlerFullNameCorrect(string registryValue)
        {          
            if(string.IsNullOrEmpty(registryValue))
                return false;

            // Takes the optionally quoted executable path before the %1 argument. Example:
            // "\"C:\\a\\h.exe\" \"%1\"" gives C:\a\h.exe.
            var re = "\"?(.*?)\"?\\s+\"?%1\"?"; //extract exe path
            var match = System.Text.RegularExpressions.Regex.Match(registryValue, re);

            return match.Success && File.Exists(match.Groups[1].Value);
        }
    }
}
