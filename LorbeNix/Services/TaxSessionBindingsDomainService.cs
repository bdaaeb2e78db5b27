namespace LorbeNix.Services
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using LorbeNix.Dto;
    using LorbeNix.Factory;
    using LorbeNix.Repository;

    /// <summary>
    /// Finds service endpoints through the session-bindings routing table and keeps that table for
    /// later lookups.
    /// </summary>
    public class TaxSessionBindingsDomainService : ITaxSessionBindingsDomainService
    {
        private readonly HttpClient httpClient;
        private readonly ITaxSessionBindingsRepository taxSessionBindingsRepository;
        private readonly string initialDomain;
        /// <summary>
        /// Null until the first successful lookup, and reset to null when the bindings call returns
        /// nothing.
        /// </summary>
        private System.Collections.Generic.IDictionary<string, string> routingTable;

        public TaxSessionBindingsDomainService(
            string domain,
            ITaxSessionBindingsRepository sessionBindingsRepository,
            ICustomHttpClientFactory httpClientFactory)
        {
            this.initialDomain = domain;
            // A localhost domain is remembered so that tax and fixed-assets lookups can be
            // redirected to the local server.
            if (domain.StartsWith("http://localhost:", StringComparison.OrdinalIgnoreCase))
            {
                this.LocalHostDomain = domain;
            }

            this.taxSessionBindingsRepository = sessionBindingsRepository;

            // The client is built once with a ten minute timeout and reused for every bindings
            // request.
            this.httpClient = httpClientFactory.CreateAuthHttp(TimeSpan.FromMinutes(10));
        }

        private string LocalHostDomain { get; set; }

        public async Task<string> GetServicesFromBindingsDomainAsync(string serviceDomainToFind = "TaxServices")
        {
            string serviceDomain = null;
            try
            {
                // A cached hit skips the server call; only a miss or an empty value triggers one.
                this.routingTable?.TryGetValue(serviceDomainToFind, out serviceDomain);
                if (string.IsNullOrEmpty(serviceDomain))
                {
                    var getSessionBindingsDataApiUrl = this.initialDomain + @"/api/security/v1/session-bindings";
                    var sessionBindings = await this.taxSessionBindingsRepository.GetSessionBindingsData(this.httpClient, getSessionBindingsDataApiUrl, "GetServicesFromBindingsDomainAsync");

                    if (sessionBindings != null)
                    {
                        // The whole table is replaced on each fetch, so a later lookup for another
                        // service name can be answered from the cache.
                        this.routingTable = sessionBindings?.RoutingTable;
                        sessionBindings?.RoutingTable.TryGetValue(serviceDomainToFind, out serviceDomain);
                    }
                    else
                    {
                        this.routingTable = null;
                    }
                }
            }
            catch (WebException ex)
            {
                // Only WebException is wrapped; other failures, such as an HTTP client timeout,
                // propagate as they are.
                throw new InvalidOperationException("GetServicesFromBindingsDomainAsync", ex);
            }

            // The localhost override applies to a cached or fetched value alike, even when the
            // routing table held a value for these two names.
            if (serviceDomainToFind.Equals("TaxServices", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(this.LocalHostDomain))
                {
                    serviceDomain = this.LocalHostDomain + @"/api/tax";
                }
            }
            else if (serviceDomainToFind.Equals("FixedAssetsServices", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(this.LocalHostDomain))
                {
                    serviceDomain = this.LocalHostDomain.Replace("http", "https") + @"/api/fixedassets";
                }
            }

            // May be null when the bindings response was null or had no entry for the requested
            // name.
            return serviceDomain;
        }
    }
}
