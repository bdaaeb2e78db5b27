/*
 * Builds URLs whose query describes the app, its configuration, the user, the machine and the
 * Windows version, plus one-shot values. The constructor gathers the static values once, some of
 * them from the registry's CurrentVersion key. BuildUrl merges these into any query already on the
 * base URL, then applies the volatile values, which win on a shared key. It then clears the
 * volatile values, so each goes out with the next built URL only. SetStaticQueryParameter changes
 * a value for every later build.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Reflection;
using System.Web;

namespace CyvaVio.Authenticator.Desktop.SecurityAndAuthServices
{
    public class ParameterizedUrlBuilder
    {
        private readonly ConfigurationBundle _configure;

        /// <summary>
        /// Static values persist across builds, while volatile ones are emptied by each BuildUrl.
        /// </summary>
        private readonly IDictionary<string, string> staticQueryParams = new Dictionary<string, string>();
        private readonly IDictionary<string, string> volatileQueryParams = new Dictionary<string, string>();

        public ParameterizedUrlBuilder(ConfigurationBundle configurationBundle)
        {
            _configure = configurationBundle ??
                throw new ArgumentNullException(nameof(configurationBundle));

            staticQueryParams["v"] = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            staticQueryParams["ProcessGuid"] = Constants.ProcessGuid;
            staticQueryParams["sp"] = _configure.ServiceProvider;      

            // firmId is skipped only when Region is "UK" and firmId is null. With Region "US" and
            // firmId null, the key is still added, with a null value.
            if (_configure.Region != "UK" || _configure.firmId != null)
            {
                staticQueryParams["firmId"] = _configure.firmId;
            }
            staticQueryParams["IsVO"] = _configure.IsVO.ToString().ToLower();
            staticQueryParams["IsNetfirm"] = _configure.IsNetfirm.ToString().ToLower();
            staticQueryParams["IsSolbenor"] = _configure.IsSolbenor.ToString().ToLower();
            staticQueryParams["applicationName"] = _configure.applicationName;
            staticQueryParams["suiteName"] = _configure.SuiteName;
            staticQueryParams["IsTrial"] = _configure.IsTrial.ToString().ToLower();

            staticQueryParams["machineId"] = MachineGuid.Get().ToString();
            staticQueryParams["osUid"] = Environment.UserName;
            staticQueryParams["locale"] = _configure.Locale;            

            // Opens the key read-only and gives null when the key or the named value is missing.
            string GetOsValue(string valueName)
            {
                string result = null;
                using (RegistryKey currentVersionKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", false))
                {
                    if (currentVersionKey != null)
                    {
                        var value = currentVersionKey.GetValue(valueName);
                        if (value != null)
                        {
                            result = value.ToString();
                        }
                    }
                }
                return result;
            }

            void AddOsValue(string queryParam, string valueName)
            {
                var value = GetOsValue(valueName);
                // A missing or empty registry value leaves the parameter out instead of sending it
                // empty.
                if (!String.IsNullOrEmpty(value))
                {
                    staticQueryParams[queryParam] = value;
                }
            }
            AddOsValue("osCurrentBuildNumber", "CurrentBuildNumber");
            AddOsValue("osBuildLabEx", "BuildLabEx");
            AddOsValue("osCSDVersion", "CSDVersion");
            AddOsValue("osCurrentType", "CurrentType");            
            AddOsValue("osEditionID", "EditionID");
            AddOsValue("osInstallationType", "InstallationType");

            staticQueryParams["osBitness"] = Environment.Is64BitOperatingSystem ? "64" : "32";
        }

        public Uri BuildUrl(string baseUrl)
        {
            var uriBuilder = new UriBuilder(baseUrl);
            // Parameters already in the base URL are kept. Static and volatile values with the
            // same name overwrite them.
            var queryParams = HttpUtility.ParseQueryString(uriBuilder.Query);

            foreach (var queryParam in staticQueryParams)
            {
                queryParams[queryParam.Key] = queryParam.Value;
            }

            foreach (var queryParam in volatileQueryParams)
            {
                queryParams[queryParam.Key] = queryParam.Value;
            }
            // The collection from ParseQueryString URL-encodes names and values when turned back
            // into a string.
            uriBuilder.Query = queryParams.ToString();
            // Volatile values are dropped here, so the next BuildUrl sends them only if they are
            // set again.
            volatileQueryParams.Clear();
            return uriBuilder.Uri;
        }

        internal void SetVolatileQueryParameter(string field, String value)
        {
            volatileQueryParams[field] = value;
        }

        internal void SetStaticQueryParameter(string field, String value)
        {
            staticQueryParams[field] = value;
        }
    }
}
