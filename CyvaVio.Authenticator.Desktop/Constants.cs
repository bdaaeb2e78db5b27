using System;

namespace CyvaVio.Authenticator.Desktop
{
    /// <summary>
    /// Shared settings for sign-in, single sign-on, timeouts, stored user keys and dialog text.
    /// Paths here are relative and get joined to a host, so they carry no leading slash.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// Made once per process at type load, so every read in one process gets the same value and
        /// each running program gets a different one.
        /// </summary>
        public static readonly string ProcessGuid = Guid.NewGuid().ToString();

        // WARNING !!!!!!!!!!!!
        // When changing the authentication host, the redirect URI must also be changed in the javascript Applet file

        public const string DefaultAuthHost = "https://login-service.example/";
        /// <summary>
        /// Relative to DefaultAuthHost, which ends in a slash, so joining the two gives one
        /// separator.
        /// </summary>
        public const string DefaultSessionPath = "api/security/v1/oidc/auth-code/session";
        public const string DefaultSessionLogoutPath = "api/security/v1/sessions/logout";
        public const string DefaultSessionUDSPath = "api/security/v1/sessions";
        public const string DefaultSecurityServiceConfigPath = "api/security/v1/desktop/csdesktop/config";
        public const string DefaultSecurityServiceGetTokensPath = "api/security/v1/desktop/csdesktop/tokens";
        /// <summary>
        /// Starts with a dot so a tenant name can be put in front of it to form a full host name.
        /// </summary>
        public const string DefaultAuth0Domain = ".identity-provider.example";
        public const string DefaultAuth0AccessTokenPath = "oauth/token"; // Gets tokens
        public const string DefaultAuth0RevokeRefreshTokenPath = "oauth/revoke";
        public const string DefaultJwtValidationPath = "api/security/v1/jwt";
        /// <summary>
        /// Programs that share a sign-in and connect to this pipe must use exactly this name.
        /// </summary>
        public const string LogoutPipeName = "pipe-csdesktop-logout";

        /// <summary>
        /// Compared against a caller's version. A change moves which programs get the older
        /// behaviour.
        /// </summary>
        public static readonly Version FEVersionBeforeReady = new Version(1, 14, 12);

        /// <summary>
        /// Base addresses per environment. Unlike DefaultAuthHost, these have no trailing slash.
        /// </summary>
        internal class Environment
        {
            internal const string Ci = "https://ci.login-service.example";
            internal const string Demo = "https://demo.login-service.example";
            internal const string Qed = "https://qed.login-service.example";
            internal const string Prod = "https://login-service.example";
        }

        // Only used by WinAppDriver testing (not FE product code)
        public const string OnlineLoginUrlCA = @"https://login-service-ca.example/auth/";
        public const string OnlineHelpUrl = @"https://help-center.example/ua/login_security/cs_us_en/2fa-overview.htm";
        public const string OnlineStatusUrl = @"https://service-status.example/";

        public const string DefaultRedirectCustomUriScheme = "com.cyvavio.csdesktop";
        public const string DefaultBrowserHandlerName = "CyvaVio.Authenticator.Desktop.BrowserHandler.exe";
        public const string DefaultFactorsUrl = "https://login-service.example/api/mfa/v1/factors";
        public const string FactorsPath = "api/mfa/v1/factors";

        internal static class LicenseType
        {
            internal const string Netfirm = "netfirm";
            internal const string Solbenor = "solbenor";
            internal const string Default = "default";
        }

        // The default network path to the VOSystem folder for Virtual Office users
        // (when login occurs from the Virtual Office website, this may be overridden by the
        // SourceLocation setting in the query string)
        public const string DefaultVODataFolder = @"Y:\VOSystem\";

        // Indicates that the path was specified, but should resolve to
        // the user's Firm ID obtained from the HTML element
        public const string JWTAccessPathInitialLoginIsVO_Variable_FirmID = "{{Configure.firmId}}";

        // Indicates that the path was specified, but should resolve to
        // the user's Username obtained from the current environment
        public const string JWTAccessPathInitialLoginIsVO_Variable_Username = "{{Environment.Username}}";

        // The private key file to use as a last resort slow path during initial login
        // with Virtual Office.
        public const string DefaultPrivateKeyPathInitialLoginIsVO = DefaultVODataFolder + JWTAccessPathInitialLoginIsVO_Variable_Username + ".PrivateKey.enc";


        // When the Virtual Office app calls us, it knows the firm username and hence
        // has been providing us with an explicit access path. Starting in 1.14, the
        // VO team put a space in that path which is forcing us to handle this default
        // internally to make it easier on them. We can hopefully obsolete this soon
        // once we know the old VO apps are all off the air.
        public const string DefaultJWTAccessPathInitialLoginIsVO = DefaultVODataFolder + JWTAccessPathInitialLoginIsVO_Variable_Username + ".jwt.enc";

        /// <summary>
        /// Single sign-on stays on unless the SkipSingleSignOn setting asks for it to be off.
        /// </summary>
        public const bool DefaultSkipSingleSignOn = false;

        // HTML resources built in to the DLL, selected as a function of the currently
        // loaded product to run as a client
        public const string EmbeddedLoginResourceName = @"CyvaVio.Authenticator.Desktop.offline-login.html";
        /// <summary>
        /// Resource names are the default namespace plus the file name. Renaming the namespace or
        /// the file without this breaks the lookup.
        /// </summary>
        public const string OverrideLoginScriptResourceName = @"CyvaVio.Authenticator.Desktop.override-script.js";

        // After X seconds, force the user to sign in again. They will lose
        // unsaved work. They will be automatically signed back in afterwards if their
        // older web session is still valid (per the server).
        // Enforced by looking for Javascript events on the account's home page.
        // 1800 seconds = 30 minutes
        public const int DefaultInactivityTimeoutSeconds = 1800;

        // Show a warning to the user # seconds before signing them out
        // 180 seconds = 3 minutes
        public const int DefaultInactivityWarningSeconds = 180;

        // Check for the warning every second
        public const int InactivityWarningCheckSeconds = 1;

        // Check if the warning HAS BEEN SHOWN every # seconds
        // 180 seconds = 3 minutes
        public const int DefaultInactivityTimeoutCheckSeconds = 180;

        // When this is surpassed we force the user to log in with username and password
        // even though they have an active session. This prevents someone from being
        // inside of CS available for months in between upgrades.
        // * The server does force the session to terminate, we're just preventing
        // the implicit login that otherwise occurs. *
        // 86400 seconds = 1 day
        public const int DefaultForceLoginTimeoutSeconds = 86400;

        // Check if the warning HAS BEEN SHOWN every # seconds
        // 8640 seconds = 2.4 hours
        public const int DefaultForceLoginTimeoutCheckSeconds = 8640;

        // Report user actity if the they are within this amount of
        // seconds of force timeout
        // (prevent never signing in when actively using the product every day)
        public const int DefaultForceLoginStillActiveSeconds = 900;

        /// <summary>
        /// Also set by EnvironmentVariableOnlineTimeoutSeconds.
        /// </summary>
        public const int DefaultOnlineTimeoutSeconds = 20; // Seconds before giving up on login/logout attempt

        /// <summary>
        /// Counted in seconds, like the other timeouts here, not in milliseconds.
        /// </summary>
        public const int WaitingTimeForAuth0Flow = 5; // Time in seconds to wait for auth0 complete asynchronous operations.

        public const int WaitingTimeForAuth0LogoutSeconds = 15; // Time in seconds to wait for auth0 to logout

        /// <summary>
        /// 2 seconds: the dialog closes by itself shortly after a repeat sign-in succeeds.
        /// </summary>
        public const int CloseDialogAfterLoginTimeout = 2; // Time in seconds to close the login dialog on the second login attempt

        /// <summary>
        /// Sentinel for turning a timeout off. It is negative so it can't be mistaken for a real
        /// count of seconds.
        /// </summary>
        public const int TimeoutDisableValue = -999;

        //
        // Validate the content of the HTML file we're going to present to the user as it loads from the remote
        // login HTML document
        //
        // A pattern match is run against the content of the file, if they match, we use it.
        // Content that fails is just discarded and the safe option of using the locally deployed
        // HTML file is used instead.

        public const bool DefaultValidateOnlineContent = false;

        /// <summary>
        /// These defaults go with one another: US region, en-US locale and the US suite name.
        /// </summary>
        public const string DefaultRegion = @"US";
        public const string DefaultLocale = @"en-US";
        public const string DefaultSuiteName = @"CS Professional Suite";

        /// <summary>
        /// The first check runs faster (50 ms) than later ones (250 ms), so a sign-in another
        /// program already holds is picked up right after start.
        /// </summary>
        public const int SingleSignOnFirstCheckFrequencyMilliseconds = 50;
        public const int SingleSignOnCheckFrequencyMilliseconds = 250;

        // On the first detected process update, we'll wait for this many milliseconds to before asking other active processes to
        // refresh their login from the stored username/password. This is an arbitrary grace period
        // to allow the new application to launch, render, and gain focus to allow cancelation, before other
        // processes get the update.
        public const int SingleSignOnProcessUpdatedMaxWaitMilliseconds = 50;

        /// <summary>
        /// Half a second for a window to show or hide.
        /// </summary>
        public const int WindowAnimationDurationMilliseconds = 500;

        /// <summary>
        /// Several processes read and write this file. UserDataSynchronizerName is the name they
        /// share to take turns.
        /// </summary>
        public const string UserDataFilename = @"Auth.json";
        /// <summary>
        /// Every process must use this exact string to coordinate, so it must not change between
        /// versions that run side by side.
        /// </summary>
        public const string UserDataSynchronizerName = @"3ffa57a2-d438-4f55-afa8-52067d4b3d3b";

        // When a Win32 exception occurs, and it's a Sharing Violation, we know to retry so the file is only
        // read by one thread/process at a time. The value describes microsoft.public.dotnet.framework:24518
        public const int ERROR_SHARING_VIOLATION = -2147024864;

        //
        // Retrying after a sharing violation.
        // This is important to retry, otherwise, if all 4 writes attempt to happen, but #2 fails
        // the last state is NOT written, and we have a split brain scenario.

        public const int SharingViolationRetryMilliseconds = 100;

        /// <summary>
        /// Company and product names, as used in the user data path.
        /// </summary>
        public const string CyvaVioCompany = @"CyvaVio";
        public const string AuthenticatorProduct = @"Authenticator.Desktop";

        //
        // Environment variables (for special testing or modification during a production
        // trouble-shooting session)
        //
        public const string EnvironmentVariableSingleSignOnPersisted = @"CyvaVio.Authenticator.Desktop:SingleSignOn:Persisted";

        /// <summary>
        /// A log setting whose value includes EnvironmentVariableLogValueTrace turns on trace
        /// output.
        /// </summary>
        public const string EnvironmentVariableLog = @"CyvaVio.Authenticator.Desktop:Log";
        public const string EnvironmentVariableLogValueTrace = @":trace";

        /// <summary>
        /// Each Config variable overrides the Default constant of the same name.
        /// </summary>
        public const string EnvironmentVariableInactivityTimeoutSeconds = @"CyvaVio.Authenticator.Desktop:Config:InactivityTimeoutSeconds";
        public const string EnvironmentVariableInactivityWarningSeconds = @"CyvaVio.Authenticator.Desktop:Config:InactivityWarningSeconds";
        public const string EnvironmentVariableInactivityTimeoutCheckSeconds = @"CyvaVio.Authenticator.Desktop:Config:InactivityTimeoutCheckSeconds";
        public const string EnvironmentVariableForceLoginTimeoutSeconds = @"CyvaVio.Authenticator.Desktop:Config:ForceLoginTimeoutSeconds";
        public const string EnvironmentVariableForceLoginTimeoutCheckSeconds = @"CyvaVio.Authenticator.Desktop:Config:ForceLoginTimeoutCheckSeconds";
        public const string EnvironmentVariableForceLoginStillActiveSeconds = @"CyvaVio.Authenticator.Desktop:Config:ForceLoginStillActiveSeconds";
        public const string EnvironmentVariableConfigValidateOnlineContent = @"CyvaVio.Authenticator.Desktop:Config:ValidateOnlineContent";
        public const string EnvironmentVariableOnlineTimeoutSeconds = @"CyvaVio.Authenticator.Desktop:Config:OnlineTimeoutSeconds";

        /// <summary>
        /// These may hold the {{...}} placeholders defined above, which are filled in before use.
        /// </summary>
        public const string EnvironmentVariableJWTAccessPathInitialLoginIsVO = @"CyvaVio.Authenticator.Desktop:Config:JWTAccessPathInitialLoginIsVO";
        public const string EnvironmentVariablePrivateKeyPathInitialLoginIsVO = @"CyvaVio.Authenticator.Desktop:Config:PrivateKeyPathInitialLoginIsVO";
        public const string EnvironmentVariableSkipSingleSignOn = @"CyvaVio.Authenticator.Desktop:Config:SkipSingleSignOn";

        /// <summary>
        /// Test only: makes the access token look invalid so the renewal path runs.
        /// </summary>
        public const string NonProdEnvironmentTestFlag = @"CyvaVio.Authenticator.Desktop:Test:ForceInvalidAccessToken";

        //
        // Login Dialog Strings
        //

        public const string LoginDialog_Caption_en_us = @"Quit";
        /// <summary>
        /// Each dialog string comes in en_us, en_ca and fr_ca forms. A new string needs all three,
        /// or one locale has no text.
        /// </summary>
        public const string LoginDialog_Caption_en_ca = @"Quit";
        public const string LoginDialog_Caption_fr_ca = @"Quitter";

        public const string LoginDialog_Application_en_us = @"this application";
        public const string LoginDialog_Application_en_ca = @"this application";
        public const string LoginDialog_Application_fr_ca = @"cette application";

        public const string LoginDialog_Quit_en_us = @"Are you sure you want to close ";
        public const string LoginDialog_Quit_en_ca = @"Are you sure you want to close ";
        public const string LoginDialog_Quit_fr_ca = @"Êtes-vous certain de vouloir fermer ";

        public const string LoginDialog_SignIn_en_us = @"Sign In";
        public const string LoginDialog_SignIn_en_ca = @"Sign In";
        public const string LoginDialog_SignIn_fr_ca = @"Connexion";

        //
        // Inactivity Warning Strings
        //
        public const string InactivityWarningForm_ApplicationNameVariable = @"{{Configure.applicationName}}";

        /// <summary>
        /// The {{Configure.applicationName}} token must match
        /// InactivityWarningForm_ApplicationNameVariable exactly, or the name is not put in.
        /// </summary>
        public const string InactivityWarningForm_InactivityWarningCaption_en_us = @"You are about to be logged off of {{Configure.applicationName}} due to inactivity";
        public const string InactivityWarningForm_InactivityWarningCaption_en_ca = @"You are about to be logged off of {{Configure.applicationName}} due to inactivity";
        public const string InactivityWarningForm_InactivityWarningCaption_fr_ca = @"Vous êtes sur le point d'être déconnecté de {{Configure.applicationName}} pour cause d'inactivité";

        /// <summary>
        /// Ends in a space so the count and then the minutes or seconds word can be added straight
        /// after. Single forms like "1 minute" already hold the number.
        /// </summary>
        public const string InactivityWarningForm_InactivityWarningCaptionWithTime_en_us = @"You are about to be logged off of {{Configure.applicationName}} due to inactivity in ";
        public const string InactivityWarningForm_InactivityWarningCaptionWithTime_en_ca = @"You are about to be logged off of {{Configure.applicationName}} due to inactivity in ";
        public const string InactivityWarningForm_InactivityWarningCaptionWithTime_fr_ca = @"Vous êtes sur le point d'être déconnecté de {{Configure.applicationName}} pour cause d'inactivité dans ";

        public const string InactivityWarningForm_InactivityWarningCaptionWithTime_Minutes_en_us = @"minutes";
        public const string InactivityWarningForm_InactivityWarningCaptionWithTime_Minutes_en_ca = @"minutes";
        public const string InactivityWarningForm_InactivityWarningCaptionWithTime_Minutes_fr_ca = @"minutes";

        public const string InactivityWarningForm_InactivityWarningCaptionWithTime_1Minute_en_us = @"1 minute";
        public const string InactivityWarningForm_InactivityWarningCaptionWithTime_1Minute_en_ca = @"1 minute";
        public const string InactivityWarningForm_InactivityWarningCaptionWithTime_1Minute_fr_ca = @"1 minute";

        public const string InactivityWarningForm_InactivityWarningCaptionWithTime_Seconds_en_us = @"seconds";
        public const string InactivityWarningForm_InactivityWarningCaptionWithTime_Seconds_en_ca = @"seconds";
        public const string InactivityWarningForm_InactivityWarningCaptionWithTime_Seconds_fr_ca = @"secondes";

        public const string InactivityWarningForm_InactivityWarningCaptionWithTime_1Second_en_us = @"1 second";
        public const string InactivityWarningForm_InactivityWarningCaptionWithTime_1Second_en_ca = @"1 second";
        public const string InactivityWarningForm_InactivityWarningCaptionWithTime_1Second_fr_ca = @"1 seconde";

        //
        // Permission and error Strings
        //
        public const string PermissionsWarning_DataPath = @"{{UserData.userDataPath}}";
        /// <summary>
        /// Holds both the PermissionsWarning_DataPath token and the application name token. Both
        /// must match their constants.
        /// </summary>
        public const string PermissionsWarning_en_us = @"Permissions to {{UserData.userDataPath}} have been restricted. Please update the folder permissions to access {{Configure.applicationName}}.";
        public const string PermissionsWarning_en_ca = @"Permissions to {{UserData.userDataPath}} have been restricted. Please update the folder permissions to access {{Configure.applicationName}}.";
        public const string PermissionsWarning_fr_ca = @"L’accès à {{UserData.userDataPath}} est restreint. Veuillez mettre à jour les autorisations du dossier pour accéder à {{Configure.applicationName}}.";

        public const string ExceptionWarning_en_us = @"Something went wrong. Failed to authenticate.";
        public const string ExceptionWarning_en_ca = @"Something went wrong. Failed to authenticate.";
        public const string ExceptionWarning_fr_ca = @"Une erreur est survenue. Échec de l’authentification.";

        // On > 64-bit it should be in HKLM\SOFTWARE\Wow6432Node\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION
        // depending on business needs 32-bit registry view might be necessary.

        public const string IEStandardsRegistryKey =
            @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

        // Actually IE9+ Standards Mode https://msdn.microsoft.com/en-us/library/ee330730(v=vs.85).aspx#browser_emulation
        // this value so that the visual styling matches that of the foreground web application.
        public const uint IE9StandardsRegistryValue = 9999;

        /// <summary>
        /// Machine identity comes from the MachineGuid value under this HKLM key.
        /// </summary>
        public const string MachineGuidRegistryKey = @"SOFTWARE\Microsoft\Cryptography";
        public const string MachineGuidRegistryValueName = @"MachineGuid";

        /// <summary>
        /// The names of query string values sent to the sign-in page. The page reads these exact
        /// names, so a rename needs a matching change on the page.
        /// </summary>
        public const string QueryParameterAuthenticatorVersion = @"v";
        public const string QueryParameterProcessGuid = @"ProcessGuid";
        public const string QueryParameterFirmId = @"firmId";
        public const string QueryParameterIsVO = @"IsVO";
        public const string QueryParameterIsNetfirm = @"IsNetfirm";
        public const string QueryParameterIsSolbenor = @"IsSolbenor";
        public const string QueryParameterApplicationName = @"applicationName";
        public const string QueryParameterSuiteName = @"suiteName";
        public const string QueryParameterLocale = @"locale";
        public const string QueryParameterIsTrial = @"IsTrial";
        public const string QueryParameterLaunchReason = @"launchReason";
        public const string QueryParameterDefaultUID = @"uid";
        public const string QueryParameterInitialMachineLaunch = @"initialMachineLaunch";
        public const string QueryParameterMachineId = @"machineId";

        /// <summary>
        /// Operating system and browser details sent with the page request to describe the machine.
        /// </summary>
        public const string QueryParameterOperatingSystemUID = @"osUid";
        public const string QueryParameterOS_CurrentBuildNumber = @"osCurrentBuildNumber";
        public const string QueryParameterOS_BuildLabEx = @"osBuildLabEx";
        public const string QueryParameterOS_CSDVersion = @"osCSDVersion";
        public const string QueryParameterOS_CurrentType = @"osCurrentType";
        public const string QueryParameterOS_EditionID = @"osEditionID";
        public const string QueryParameterOS_InstallationType = @"osInstallationType";
        public const string QueryParameterOS_Bitness = @"osBitness";
        public const string QueryParameterIE_Version = @"ieVersion";
        public const string QueryParameterIE_svcVersion = @"iesvcVersion";

        public const string QueryParameterIsOffline = @"IsOffline"; // Extract diagnostic data when offline
        public const string QueryParameterServiceProvider = @"sp"; // To support authentication for different service providers
        public const string DefaultQueryParameterServiceProviderValue = @"csdesktop";
        public const string QueryParameterServiceProviderValueCA = @"dtdesktop";
        public const string QueryParameterServiceProviderValueUK = @"ukdesktop";

        /// <summary>
        /// Id of the page element that holds the dialog. The page markup must use the same id.
        /// </summary>
        public const string HtmlBoundingElementId = @"tr-auth-dialog-container";

        /// <summary>
        /// Sign-in fields are found as input elements named uid and pwd. The password value is read
        /// from the value attribute.
        /// </summary>
        public const string HtmlInputElement = @"input";
        public const string HtmlUserIdElementName = @"uid";
        public const string HtmlPasswordElementName = @"pwd";

        public const string HtmlValueAttribute = @"value";

        /// <summary>
        /// Off unless a setting turns it on.
        /// </summary>
        public const bool DefaultInternalConversionsMode = false;

        //
        // Restore previously authenticated process when a crash occurs
        //
        public const string UserKeySuccessfulLogin = @"SuccessfulLogin";
        public const string UserKeyPasswordHashPrefix = @"password-hash:"; // The original login service doesn't have encrypted password store for all versions of client
        public const string UserKeyEmailPrefix = @"email:"; // for a specific product license isTrial
        public const string UserKeyLastSuccessfulUsername = @"lastSuccessfulUid"; // kept for logging when inactivity login expiration occurs
        public const string UserKeyJwtToken = @"jwt_token";
        public const string UserKeyRefreshToken = @"refresh_token";

        /// <summary>
        /// The single sign-on key prefixes below all begin with this start string, so a search by
        /// UserKeySingleSignOnStart finds every one of them.
        /// </summary>
        public const string UserKeySingleSignOnStart = @"activelogin-";
        public const string UserKeySingleSignOnDelimiter = @":";

        public const string UserKeySingleSignOnUsernamePrefix = @"activelogin-username:";
        public const string UserKeySingleSignOnEmailPrefix = @"activelogin-email:";
        public const string UserKeySingleSignOnJWTPrefix = @"activelogin-jwt:";
        public const string UserKeySingleSignOnUtcTimeTicksPrefix = @"activelogin-utctimeticks:";
        public const string UserKeySingleSignOnHashPrefix = @"activelogin-hash:";
        /// <summary>
        /// The older key format is kept next to the current one so that older programs can still
        /// read the shared sign-in.
        /// </summary>
        public const string UserKeySingleSignOnV267ProcessNamePrefix = @"activelogin-processname:";
        public const string UserKeySingleSignOnV267ProcessStartTimeTicksPrefix = @"activelogin-processstarttimeticks:";
        public const string UserKeySingleSignOnV267HashPrefix = @"activelogin-v267hash:"; // Does not include process start time for reasons of legacy compatibility.
        public const string SSOEnvVarKeyEndOfLifeUtcTicks = @"sso.envvar-eolUtcTicks";
        public const string SSOEnvVarKeyHash = @"sso.envvar-hash";
        public const string SSOEnvVarProcessIdWildcard = @"*";
        /// <summary>
        /// Starting value for the sign-in hash. Every version that shares a sign-in must use the
        /// same value, or their hashes won't match.
        /// </summary>
        public const string SSOHashInit = @"616628830E604EA6864E27519D716131";

        /// <summary>
        /// Names and values of JWT claims. The mfa claim holds one of the four values listed below.
        /// </summary>
        public const string JwtUidClaimProperty = @"uid";
        public const string JwtMfaClaimProperty = @"mfa";
        public const string JwtMfaClaimValue_NotRequired = @"not-required";
        public const string JwtMfaClaimValue_SetupRequired = @"setup-required";
        public const string JwtMfaClaimValue_Pending = @"pending";
        public const string JwtMfaClaimValue_Passed = @"passed";
    }
}
