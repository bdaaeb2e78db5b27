using System;
using CyvaVio.Authenticator.Desktop.SecurityAndAuthServices;

namespace CyvaVio.Authenticator.Desktop
{
    /// <summary>
    /// Every setting of one authentication, with the tokens it holds. Configure reads and writes
    /// one shared bundle; keyed token sets and alternate authentications get their own.
    /// </summary>
    public class ConfigurationBundle
    {
        public string firmId { get; set; }
        public bool IsVO { get; set; }
        public bool IsNetfirm { get; set; }
        public bool IsSolbenor { get; set; }
        public string applicationName { get; set; }
        public string SuiteName { get; set; } = Constants.DefaultSuiteName;
        public bool IsTrial { get; set; }
        public bool DisplayInactivityWarning { get; set; }
        public string JwtPath { get; set; }
        public string UDSPath { get; set; }
        public string Url { get; set; } = Constants.DefaultAuthHost;
        public bool InternalConversionsMode { get; set; } = Constants.DefaultInternalConversionsMode;
        public bool IsUniqueTokenSet { get; set; }
        public string FactorsUrl { get; set; } = Constants.DefaultFactorsUrl;
        public long InactivityTimeoutSeconds { get; set; } = Constants.DefaultInactivityTimeoutSeconds;
        public long InactivityWarningSeconds { get; set; } = Constants.DefaultInactivityWarningSeconds;
        public long InactivityTimeoutCheckSeconds { get; set; } = Constants.DefaultInactivityTimeoutCheckSeconds;
        public long ForceLoginTimeoutSeconds { get; set; } = Constants.DefaultForceLoginTimeoutSeconds;
        public long ForceLoginTimeoutCheckSeconds { get; set; } = Constants.DefaultForceLoginTimeoutCheckSeconds;
        public long ForceLoginStillActiveSeconds { get; set; } = Constants.DefaultForceLoginStillActiveSeconds;
        public bool ValidateOnlineContent { get; set; } = Constants.DefaultValidateOnlineContent;
        public long OnlineTimeoutSeconds { get; set; } = Constants.DefaultOnlineTimeoutSeconds;
        public bool SkipInitialLoginIsVO { get; set; }
        public string JWTAccessPathInitialLoginIsVO { get; set; } = Constants.DefaultJWTAccessPathInitialLoginIsVO;
        public string PrivateKeyPathInitialLoginIsVO { get; set; } = Constants.DefaultPrivateKeyPathInitialLoginIsVO;
        public bool SkipSingleSignOn { get; set; } = Constants.DefaultSkipSingleSignOn;
        public IntPtr ForceApplicationWindowHandle { get; set; } = IntPtr.Zero;
        public string Region { get; set; } = Constants.DefaultRegion;
        public string Locale { get; set; } = Constants.DefaultLocale;
        public Events Callback { get; set; }
        public bool OfflineModeAllowed { get; set; }

        /// <summary>
        /// Set for an alternate authentication started without timeout behavior: no inactivity
        /// or forced sign-in applies.
        /// </summary>
        public bool SuppressTimeout { get; set; }

        public Auth0Tokens Auth0Tokens { get; set; }
        public string UDSLongToken { get; set; } = string.Empty;

        /// <summary>
        /// The "sp" query parameter: the service provider that signs in for this Region.
        /// </summary>
        public string ServiceProvider
        {
            get
            {
                switch (Region)
                {
                    case "CA": return Constants.QueryParameterServiceProviderValueCA;
                    case "UK": return Constants.QueryParameterServiceProviderValueUK;
                    default: return Constants.DefaultQueryParameterServiceProviderValue;
                }
            }
        }

        /// <summary>
        /// A shallow copy: a setting or token later set on either side does not reach the other,
        /// but both share the same Auth0Tokens and Callback objects until one is replaced.
        /// </summary>
        public ConfigurationBundle Clone()
        {
            return (ConfigurationBundle)MemberwiseClone();
        }
    }
}
