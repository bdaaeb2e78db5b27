/*
 * Holds one shared ConfigurationBundle of sign-in settings behind static properties and forwards
 * session and token calls to a Manager built on that bundle. Every property except LoginPath reads
 * or writes a field of the bundle, so values set before the shared manager is created are in the
 * bundle it receives. Only Run and GetSSOJwtTokenForVOBackgroundDownload create that manager; the
 * other shared calls return empty, false or nothing until one of them has run, and most also do
 * nothing when IsTrial is true. Keyed calls instead use separate managers built from a clone of
 * the bundle, kept per key in a concurrent dictionary. The static constructor seeds defaults,
 * several of which can be overridden by environment variables.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyvaVio.Authenticator.Desktop
{
    public static class Configure
    {
        /// <summary>
        /// Used only by DefaultConfigProperty to record environment overrides. Static field
        /// initializers run before the static constructor body, so it already exists when that body
        /// calls DefaultConfigProperty.
        /// </summary>
        static readonly Log log = new Log(typeof(Configure));

        /// <summary>
        /// The reference never changes, but its fields change through every property setter. It is
        /// handed to the shared Manager and cloned for keyed managers and for SnapshotAsBundle.
        /// </summary>
        static readonly ConfigurationBundle legacySingleConfig = new ConfigurationBundle();
        /// <summary>
        /// Stays null until Run or GetSSOJwtTokenForVOBackgroundDownload creates it, and is then
        /// reused for the rest of the process.
        /// </summary>
        static Manager manager = null;
        /// <summary>
        /// Keyed managers, one per caller key. The dictionary is safe to read and write from any
        /// thread, and a new key's manager is made under its lock; Manager instances are locked on
        /// their own.
        /// </summary>
        static ConcurrentDictionary<string, Manager> uniqueAuthentications = new ConcurrentDictionary<string, Manager>();

        /// <summary>
        /// Every value is assigned through the public setters, so the defaults land in
        /// legacySingleConfig like any later caller's values. A caller that sets a property
        /// afterwards overwrites the default.
        /// </summary>
        static Configure()
        {
            Url = "https://portal.example/";
            FactorsUrl = "https://portal.example/api/mfa/v1/factors";
            // The {{Environment.Username}} token is kept as literal text here; nothing in this
            // file replaces it.
            JWTAccessPathInitialLoginIsVO = DefaultConfigProperty<string>("CyvaVio.Authenticator.Desktop:Config:JWTAccessPathInitialLoginIsVO", "Y:\\VOSystem\\{{Environment.Username}}.jwt.enc");
            PrivateKeyPathInitialLoginIsVO = DefaultConfigProperty<string>("CyvaVio.Authenticator.Desktop:Config:PrivateKeyPathInitialLoginIsVO", "Y:\\VOSystem\\{{Environment.Username}}.PrivateKey.enc");
            // An override goes through DefaultConfigProperty, so "true" or "False" are accepted,
            // while "yes" fails to parse and leaves false.
            SkipSingleSignOn = DefaultConfigProperty<bool>("CyvaVio.Authenticator.Desktop:Config:SkipSingleSignOn", false);
            // For the long settings, an environment value of "900" becomes 900. A value such as
            // "abc" makes the converter throw, which DefaultConfigProperty swallows, so the
            // Constants default is kept.
            InactivityTimeoutSeconds = DefaultConfigProperty<long>("CyvaVio.Authenticator.Desktop:Config:InactivityTimeoutSeconds", Constants.DefaultInactivityTimeoutSeconds);
            InactivityWarningSeconds = DefaultConfigProperty<long>("CyvaVio.Authenticator.Desktop:Config:InactivityWarningSeconds", Constants.DefaultInactivityWarningSeconds);
            InactivityTimeoutCheckSeconds = DefaultConfigProperty<long>("CyvaVio.Authenticator.Desktop:Config:InactivityTimeoutCheckSeconds", Constants.DefaultInactivityTimeoutCheckSeconds);
            ForceLoginTimeoutSeconds = DefaultConfigProperty<long>("CyvaVio.Authenticator.Desktop:Config:ForceLoginTimeoutSeconds", Constants.DefaultForceLoginTimeoutSeconds);
            ForceLoginTimeoutCheckSeconds = DefaultConfigProperty<long>("CyvaVio.Authenticator.Desktop:Config:ForceLoginTimeoutCheckSeconds", Constants.DefaultForceLoginTimeoutCheckSeconds);
            ForceLoginStillActiveSeconds = DefaultConfigProperty<long>("CyvaVio.Authenticator.Desktop:Config:ForceLoginStillActiveSeconds", Constants.DefaultForceLoginStillActiveSeconds);
            ValidateOnlineContent = DefaultConfigProperty<bool>("CyvaVio.Authenticator.Desktop:Config:ValidateOnlineContent", false);
            OnlineTimeoutSeconds = DefaultConfigProperty<long>("CyvaVio.Authenticator.Desktop:Config:OnlineTimeoutSeconds", Constants.DefaultOnlineTimeoutSeconds);
            // Region, Locale, SuiteName and this handle are not read from the environment; only
            // properties seeded through DefaultConfigProperty can be overridden that way.
            ForceApplicationWindowHandle = IntPtr.Zero;
            Region = "US";
            Locale = "en-US";
            SuiteName = "CS Professional Suite";
            InternalConversionsMode = false;
        }

        /// <summary>
        /// A do-nothing Events used by the Callback getter when no callback is set. Because
        /// CanTerminateApplication returns false, a missing callback never agrees to terminate the
        /// application.
        /// </summary>
        private class EventsSink : Events
        {
            public void LoginDialogOpening() { }

            public void LoginDialogClosed() { }

            public void UPValidatedNoPersist(string username, string password) { }

            public void LoginSucceeded(string username, object loginData) { }

            public void LoginSucceededWithJWT(string username, object loginData, string jwt) { }

            public void UDSLongTokenUpdated(string UDSLongToken) { }

            public bool CanTerminateApplication() { return false; }

            public void TerminateApplication() { }
        }


        /// <summary>
        /// Read at call time by ValidateSolbenorJwtToken and RunPasswordGenerator, so changing it
        /// affects later calls to both.
        /// </summary>
        public static string firmId
        {
            get
            {
                return legacySingleConfig.firmId;
            }
            set
            {
                legacySingleConfig.firmId = value;
            }
        }

        public static bool IsVO
        {
            get
            {
                return legacySingleConfig.IsVO;
            }
            set
            {
                legacySingleConfig.IsVO = value;
            }
        }

        public static bool IsNetfirm
        {
            get
            {
                return legacySingleConfig.IsNetfirm;
            }
            set
            {
                legacySingleConfig.IsNetfirm = value;
            }
        }

        public static bool IsSolbenor
        {
            get
            {
                return legacySingleConfig.IsSolbenor;
            }
            set
            {
                legacySingleConfig.IsSolbenor = value;
            }
        }

        public static string applicationName
        {
            get
            {
                return legacySingleConfig.applicationName;
            }
            set
            {
                legacySingleConfig.applicationName = value;
            }
        }
        public static string SuiteName
        {
            get
            {
                return legacySingleConfig.SuiteName;
            }
            set
            {
                legacySingleConfig.SuiteName = value;
            }
        }


        /// <summary>
        /// When true, Run and GetSSOJwtTokenForVOBackgroundDownload never create the shared
        /// manager, and the shared token calls return empty or false. The keyed calls,
        /// MarkStillActive, RunMFAPrivilegeEscalation and EnvVarPersistSingleSignOn do not check
        /// it.
        /// </summary>
        public static bool IsTrial
        {
            get
            {
                return legacySingleConfig.IsTrial;
            }
            set
            {
                legacySingleConfig.IsTrial = value;
            }
        }

        public static bool DisplayInactivityWarning
        {
            get
            {
                return legacySingleConfig.DisplayInactivityWarning;
            }
            set
            {
                legacySingleConfig.DisplayInactivityWarning = value;
            }
        }


        public static string JwtPath
        {
            get
            {
                return legacySingleConfig.JwtPath;
            }
            set
            {
                legacySingleConfig.JwtPath = value;
            }
        }

        public static string UDSPath
        {
            get
            {
                return legacySingleConfig.UDSPath;
            }
            set
            {
                legacySingleConfig.UDSPath = value;
            }
        }

        public static string Url
        {
            get
            {
                return legacySingleConfig.Url;
            }
            set
            {
                legacySingleConfig.Url = value;
            }
        }

        public static bool InternalConversionsMode
        {
            get
            {
                return legacySingleConfig.InternalConversionsMode;
            }
            set
            {
                legacySingleConfig.InternalConversionsMode = value;
            }
        }
        
        /// <summary>
        /// GetOrCreateUniqueManager sets this to true on each keyed clone; the shared bundle keeps
        /// whatever is assigned here.
        /// </summary>
        public static bool IsUniqueTokenSet
        {
            get
            {
                return legacySingleConfig.IsUniqueTokenSet;
            }
            set
            {
                legacySingleConfig.IsUniqueTokenSet = value;
            }
        }

        public static string FactorsUrl
        {
            get
            {
                return legacySingleConfig.FactorsUrl;
            }
            set
            {
                legacySingleConfig.FactorsUrl = value;
            }
        }

        public static long InactivityTimeoutSeconds
        {
            get
            {
                return legacySingleConfig.InactivityTimeoutSeconds;
            }
            set
            {
                legacySingleConfig.InactivityTimeoutSeconds = value;
            }
        }

        public static long InactivityWarningSeconds
        {
            get
            {
                return legacySingleConfig.InactivityWarningSeconds;
            }
            set
            {
                legacySingleConfig.InactivityWarningSeconds = value;
            }
        }

        public static long InactivityTimeoutCheckSeconds
        {
            get
            {
                return legacySingleConfig.InactivityTimeoutCheckSeconds;
            }
            set
            {
                legacySingleConfig.InactivityTimeoutCheckSeconds = value;
            }
        }

        public static long ForceLoginTimeoutSeconds
        {
            get
            {
                return legacySingleConfig.ForceLoginTimeoutSeconds;
            }
            set
            {
                legacySingleConfig.ForceLoginTimeoutSeconds = value;
            }
        }

        public static long ForceLoginTimeoutCheckSeconds
        {
            get
            {
                return legacySingleConfig.ForceLoginTimeoutCheckSeconds;
            }
            set
            {
                legacySingleConfig.ForceLoginTimeoutCheckSeconds = value;
            }
        }

        public static long ForceLoginStillActiveSeconds
        {
            get
            {
                return legacySingleConfig.ForceLoginStillActiveSeconds;
            }
            set
            {
                legacySingleConfig.ForceLoginStillActiveSeconds = value;
            }
        }

        public static bool ValidateOnlineContent
        {
            get
            {
                return legacySingleConfig.ValidateOnlineContent;
            }
            set
            {
                legacySingleConfig.ValidateOnlineContent = value;
            }
        }

        public static long OnlineTimeoutSeconds
        {
            get
            {
                return legacySingleConfig.OnlineTimeoutSeconds;
            }
            set
            {
                legacySingleConfig.OnlineTimeoutSeconds = value;
            }
        }

        public static bool SkipInitialLoginIsVO
        {
            get
            {
                return legacySingleConfig.SkipInitialLoginIsVO;
            }
            set
            {
                legacySingleConfig.SkipInitialLoginIsVO = value;
            }
        }

        public static string JWTAccessPathInitialLoginIsVO
        {
            get
            {
                return legacySingleConfig.JWTAccessPathInitialLoginIsVO;
            }
            set
            {
                legacySingleConfig.JWTAccessPathInitialLoginIsVO = value;
            }
        }

        public static string PrivateKeyPathInitialLoginIsVO
        {
            get
            {
                return legacySingleConfig.PrivateKeyPathInitialLoginIsVO;
            }
            set
            {
                legacySingleConfig.PrivateKeyPathInitialLoginIsVO = value;
            }
        }

        public static bool SkipSingleSignOn
        {
            get
            {
                return legacySingleConfig.SkipSingleSignOn;
            }
            set
            {
                legacySingleConfig.SkipSingleSignOn = value;
            }
        }

        public static IntPtr ForceApplicationWindowHandle
        {
            get
            {
                return legacySingleConfig.ForceApplicationWindowHandle;
            }
            set
            {
                legacySingleConfig.ForceApplicationWindowHandle = value;
            }
        }

        public static string Region
        {
            get
            {
                return legacySingleConfig.Region;
            }

            set
            {
                legacySingleConfig.Region = value;
            }
        }

        public static string Locale
        {
            get
            {
                return legacySingleConfig.Locale;
            }

            set
            {
                legacySingleConfig.Locale = value;
            }
        }

        /// <summary>
        /// If no callback was set, each read returns a new EventsSink, so two reads give different
        /// objects and the bundle's own Callback stays null. Assigning null brings this fallback
        /// back.
        /// </summary>
        public static Events Callback
        {
            get
            {
                return legacySingleConfig.Callback ?? new EventsSink();
            }

            set
            {
                legacySingleConfig.Callback = value;
            }
        }

        public static bool OfflineModeAllowed
        {
            get
            {
                return legacySingleConfig.OfflineModeAllowed;
            }
            set
            {
                legacySingleConfig.OfflineModeAllowed = value;
            }
        }

        /// <summary>
        /// A plain static field, not stored in the bundle, so clones, keyed managers and snapshots
        /// never carry it.
        /// </summary>
        public static string LoginPath;
        
        /// <summary>
        /// The first call outside trial mode creates the shared manager, and later calls reuse it.
        /// Each call asks that same manager for an InitialLogin run.
        /// </summary>
        public static void Run()
        {
            if (!IsTrial)
            {
                if (manager == null)
                {
                    manager = new Manager(legacySingleConfig);
                }
                manager.Run(LaunchReason.InitialLogin);
            }
        }

        /// <summary>
        /// Can be the first call, since it creates the shared manager just as Run does. In trial
        /// mode it returns an empty string and creates nothing.
        /// </summary>
        public static string GetSSOJwtTokenForVOBackgroundDownload(int durationMilliseconds)
        {
            if (!IsTrial)
            {
                if (manager == null)
                {
                    manager = new Manager(legacySingleConfig);
                }

                return manager.GetSSOJwtTokenForVOBackgroundDownload(durationMilliseconds);
            }

            return string.Empty;
        }

        /// <summary>
        /// No IsTrial check; before the shared manager exists this does nothing.
        /// </summary>
        public static void MarkStillActive()
        {
            if (manager != null)
            {
                manager.MarkStillActive();
            }
        }

        public static void Logout()
        {
            if (!IsTrial)
            {
                if (manager != null)
                {
                    manager.Logout();
                }
            }
        }

        /// <summary>
        /// This and the other shared token getters below never create the manager. Before Run or
        /// GetSSOJwtTokenForVOBackgroundDownload has been called, they return an empty string or
        /// false.
        /// </summary>
        public static string GetSolbenorTokenFresh()
        {
            if (!IsTrial)
            {
                if (manager != null)
                {
                    return manager.GetSolbenorTokenFresh();
                }
            }

            return string.Empty;
        }

        public static string GetSolbenorToken(bool isElevatedOperation)
        {
            if (!IsTrial)
            {
                if (manager != null)
                {
                    // silent: false is passed here; GetSolbenorTokenSilently passes silent: true
                    // and fixes isElevatedOperation to false.
                    return manager.GetSolbenorToken(isElevatedOperation, silent: false);
                }
            }

            return string.Empty;
        }

        public static string GetSolbenorTokenSilently()
        {
            if (!IsTrial)
            {
                if (manager != null)
                {
                    return manager.GetSolbenorToken(isElevatedOperation: false, silent: true);
                }
            }

            return string.Empty;
        }

        public static bool ValidateSolbenorToken(string token)
        {
            if (!IsTrial)
            {
                if (manager != null)
                {
                    return manager.ValidateSolbenorToken(token);
                }
            }

            return false;
        }

        public static string GetSolbenorJwtToken(bool isElevatedOperation)
        {
            if (!IsTrial)
            {
                if (manager != null)
                {
                    return manager.GetSolbenorJwtToken(isElevatedOperation);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Passes the firmId current at the time of the call as the second argument.
        /// </summary>
        public static bool ValidateSolbenorJwtToken(string token)
        {
            if (!IsTrial)
            {
                if (manager != null)
                {
                    return manager.ValidateSolbenorJwtToken(token, firmId);
                }
            }

            return false;
        }

        /// <summary>
        /// The CIAM methods delegate to the manager's GetAuth0AccessToken, with the same silent and
        /// isElevatedOperation pattern as the Solbenor getters.
        /// </summary>
        public static string GetCiamAccessToken(bool isElevatedOperation)
        {
            if (!IsTrial)
            {
                if (manager != null)
                {
                    return manager.GetAuth0AccessToken(isElevatedOperation, silent: false);
                }
            }

            return string.Empty;
        }

        public static string GetCiamAccessTokenSilently()
        {
            if (!IsTrial)
            {
                if (manager != null)
                {
                    return manager.GetAuth0AccessToken(isElevatedOperation: false, silent: true);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns a new random GUID string, usable as a key for the keyed methods. Those methods
        /// accept any non-null string, so callers may also supply their own keys.
        /// </summary>
        public static string GenerateKey()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// A null key returns empty. Any other key gets its manager, creating one if needed.
        /// Locking on that manager serializes calls for the same key, while different keys can run
        /// at once. IsTrial is not checked.
        /// </summary>
        public static string GetUniqueSolbenorTokenByKey(string key, bool isElevatedOperation)
        {
            if (key == null)
            {
                return string.Empty;
            }

            Manager unique = GetOrCreateUniqueManager(key);

            lock (unique)
            {
                return unique.GetSolbenorToken(isElevatedOperation, silent: false);
            }
        }

        /// <summary>
        /// Unlike the non-silent form, this never creates a manager: an unknown key returns empty.
        /// </summary>
        public static string GetUniqueSolbenorTokenByKeySilently(string key)
        {
            if (key == null)
            {
                return string.Empty;
            }

            Manager unique;

            if (uniqueAuthentications.TryGetValue(key, out unique))
            {
                lock (unique)
                {
                    return unique.GetSolbenorToken(isElevatedOperation: false, silent: true);
                }
            }
            else
            {
                return string.Empty;
            }
        }

        public static string GetUniqueCiamAccessTokenByKey(string key, bool isElevatedOperation)
        {
            if (key == null)
            {
                return string.Empty;
            }

            Manager unique = GetOrCreateUniqueManager(key);

            lock (unique)
            {
                return unique.GetAuth0AccessToken(isElevatedOperation, silent: false);
            }
        }

        /// <summary>
        /// Same lookup-only behaviour as GetUniqueSolbenorTokenByKeySilently, for the CIAM token.
        /// </summary>
        public static string GetUniqueCiamAccessTokenByKeySilently(string key)
        {
            if (key == null)
            {
                return string.Empty;
            }

            Manager unique;

            if (uniqueAuthentications.TryGetValue(key, out unique))
            {
                lock (unique)
                {
                    return unique.GetAuth0AccessToken(isElevatedOperation: false, silent: true);
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The clone keeps the shared settings but starts with no tokens, an empty UDS long token,
        /// and IsUniqueTokenSet set, so the keyed set signs in separately. Settings changed later
        /// on Configure do not reach managers already created. Threads asking for the same new key
        /// get the one manager.
        /// </summary>
        private static Manager GetOrCreateUniqueManager(string key)
        {
            Manager unique;

            // Locking the dictionary makes the check and the add one step for all callers of this
            // method. Without it, two threads could each build a manager for the same new key.
            lock (uniqueAuthentications)
            {
                if (!uniqueAuthentications.TryGetValue(key, out unique))
                {
                    // The clone captures the settings as they are now.
                    ConfigurationBundle cloned = legacySingleConfig.Clone();
                    cloned.Auth0Tokens = null;
                    cloned.UDSLongToken = string.Empty;
                    cloned.IsUniqueTokenSet = true;

                    unique = new Manager(cloned);

                    // This method is the only place entries are added, and it does so under the
                    // lock after TryGetValue missed, so the add finds the key absent.
                    uniqueAuthentications.TryAdd(key, unique);
                }
            }

            return unique;
        }

        /// <summary>
        /// A null or unknown key returns false. The manager lock keeps other keyed calls for this
        /// key from running during revocation.
        /// </summary>
        public static bool RevokeUniqueTokenSet(string key)
        {
            if (key == null)
            {
                return false;
            }

            Manager unique;

            if (uniqueAuthentications.TryGetValue(key, out unique))
            {
                lock (unique)
                {
                    bool revoked = unique.RevokeAllTokens();

                    // The entry is removed only when revocation succeeds, so a failed revoke
                    // leaves the manager in place to be tried again. After removal, the next
                    // non-silent keyed call for the key builds a fresh manager from the current
                    // settings.
                    if (revoked)
                    {
                        uniqueAuthentications.TryRemove(key, out _);
                    }

                    return revoked;
                }
            }
            else
            {
                return false;
            }
        }

        public static bool CanRunMFAPrivilegeEscalation()
        {
            return true;
        }

        /// <summary>
        /// False until the shared manager exists. CanRunMFAPrivilegeEscalation always returns
        /// true, so the result depends only on the shared manager.
        /// </summary>
        public static bool RunMFAPrivilegeEscalation()
        {
            if (!CanRunMFAPrivilegeEscalation())
                return false;

            if (manager == null)
                return false;

            if (!manager.RunMFAPrivilegeEscalation())
                return false;

            return true;
        }

        /// <summary>
        /// Unlike the keyed clone, Auth0Tokens and UDSLongToken are not cleared here, and
        /// IsUniqueTokenSet is not set.
        /// </summary>
        public static ConfigurationBundle SnapshotAsBundle()
        {
            return legacySingleConfig.Clone();
        }

        /// <summary>
        /// No IsTrial check; this does nothing until the shared manager exists.
        /// </summary>
        public static void EnvVarPersistSingleSignOn(int durationMilliseconds)
        {
            if (manager == null) return;

            manager.EnvVarPersistSingleSignOn(durationMilliseconds);
        }

        /// <summary>
        /// A null or empty variable returns the default right away. Otherwise the raw text is
        /// logged, then parsed with the TypeConverter for T. Any exception from the conversion or
        /// the cast is swallowed, and a null result also falls back, so a bad override always gives
        /// defaultValue and is never reported as an error.
        /// </summary>
        private static T DefaultConfigProperty<T>(string env, T defaultValue)
        {
            string setting = System.Environment.GetEnvironmentVariable(env);

            try
            {
                if (!string.IsNullOrEmpty(setting))
                {
                    log.LogInfo($"Getting environment overridden configuration {env} : {setting}");

                    object config = TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(setting);

                    if (config != null)
                    {
                        T parsedConfig = (T)config;

                        log.LogInfo($"Parsed overridden configuration {parsedConfig}");
                        return parsedConfig;
                    }
                }
            }
            catch { }

            return defaultValue;
        }

        /// <summary>
        /// Hands the current firmId to PasswordGenerator.Configure.RunGenerator; no manager is
        /// needed.
        /// </summary>
        public static void RunPasswordGenerator()
        {
            PasswordGenerator.Configure.RunGenerator(firmId);
        }

        /// <summary>
        /// Reads the static Log.LastError, which is shared by every Log instance rather than tied
        /// to a manager or key.
        /// </summary>
        public static string GetLastError()
        {
            return Log.LastError;
        }
    }
}
