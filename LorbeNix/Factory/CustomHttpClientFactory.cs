/*
 * Creates HttpClients whose pipeline runs an authentication handler ahead of the network handler,
 * each with the given timeout. One variant also caps how many requests run at once.
 */
using LorbeNix.Handlers;
using LorbeNix.Services;
using System;
using System.Net.Http;

namespace LorbeNix.Factory
{
    public class CustomHttpClientFactory : ICustomHttpClientFactory
    {
        private readonly IAuthService authService;

        public CustomHttpClientFactory(IAuthService authService)
        {
            this.authService = authService;
        }

        /// <summary>
        /// Each call builds a new handler pipeline, while all clients share the one authService.
        /// </summary>
        public HttpClient CreateAuthHttp(TimeSpan timeout)
        {
            var httpClient = HttpClientFactory.Create(new DelegatingHandler[]
            {
                new AuthHandler(authService)
            });

            httpClient.Timeout = timeout;
            return httpClient;
        }

        /// <summary>
        /// The semaphore lives in the handler created here, so the maxThreads cap applies to each
        /// returned client separately, not across clients.
        /// </summary>
        public HttpClient CreateSemaphoreHttp(TimeSpan timeout, int maxThreads)
        {
            var httpClient = HttpClientFactory.Create(new DelegatingHandler[]
            {
                new ThrottlingDelegatingHandler(maxThreads, authService)
            });

            httpClient.Timeout = timeout;
            return httpClient;
        }
    }
}
