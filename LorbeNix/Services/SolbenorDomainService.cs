namespace LorbeNix.Services
{
    using System;
    using System.Globalization;
    using System.Net.Http;
    using System.Net.Http.Headers;

    /// <summary>
    /// The Solbenor domain service.
    /// </summary>
    public class SolbenorDomainService
    {
        /// <summary>
        /// Gets the Redirect Domain.
        /// </summary>
        public string RedirectDomain { get; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolbenorDomainService" /> class.
        /// </summary>
        /// <param name="domainServer">The domain server.</param>
        public SolbenorDomainService(string domainServer)
        {
            // A caller-supplied domain is used exactly as given and gets no redirect domain.
            this.Domain = domainServer;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SolbenorDomainService" /> class.
        /// </summary>
        /// <param name="domainServer">The domain server.</param>
        /// <param name="domainPort">If not 0, the server will use this port. Needed for some testing.</param>
        public SolbenorDomainService(DomainServer domainServer, int domainPort = 0)
        {
            switch (domainServer)
            {
                case DomainServer.CI:
                    // Each named environment maps to one fixed base URL with no trailing slash,
                    // because callers append paths starting with "/".
                    this.Domain = "https://ci.solbenor.example";
                    break;
                case DomainServer.Demo:
                    this.Domain = "https://demo.solbenor.example";
                    break;
                case DomainServer.Qed:
                    this.Domain = "https://qed.solbenor.example";
                    break;
                case DomainServer.Prod:
                    this.Domain = "https://solbenor.example";
                    break;
                case DomainServer.Localhost:
                    this.Domain = string.Format(CultureInfo.InvariantCulture, "http://localhost:{0}", domainPort);
                    // Only the localhost server sets a redirect, so sign-in runs against the demo
                    // host while service calls can stay local.
                    this.RedirectDomain = "https://demo.solbenor.example";
                    break;
                case DomainServer.NotSet:
                    // NotSet is rejected on purpose so that a missing choice is not treated as any
                    // real environment.
                    throw new ArgumentException("Failed to call with correct domainServer");
                default:
                    throw new ArgumentOutOfRangeException(nameof(domainServer), domainServer, null);
            }
        }

        /// <summary>
        /// Gets a value that represents the domain.
        /// </summary>
        public string Domain { get; }

        /// <summary>
        /// The domain sever.
        /// </summary>
        public enum DomainServer
        {
            /// <summary>
            /// A CI Solbenor sever.
            /// </summary>
            CI,

            /// <summary>
            /// A demo Solbenor sever.
            /// </summary>
            Demo,

            /// <summary>
            /// A QED Solbenor sever.
            /// </summary>
            Qed,

            /// <summary>
            /// A Production Solbenor sever.
            /// </summary>
            Prod,

            /// <summary>
            /// A Local host.
            /// </summary>
            Localhost,

            /// <summary>
            /// No server selected.
            /// </summary>
            NotSet,
        }
    }
}
