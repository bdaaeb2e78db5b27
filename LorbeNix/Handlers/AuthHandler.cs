/*
 * Adds authentication and tracing headers to outgoing requests and retries once with a refreshed
 * token when the server rejects the call. Each request gets its own chain and call ids, which are
 * logged with the method, the URI and the resulting status. ThrottlingDelegatingHandler runs the
 * same logic inside a semaphore, so only a set number of requests are in flight at once.
 */
using log4net;
using LorbeNix.Services;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace LorbeNix.Handlers
{
    public class AuthHandler : DelegatingHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IAuthService authService;
        public AuthHandler(IAuthService authService)
        {
            this.authService = authService;
        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            // Set the Authorization header with scheme UDSLongToken.
            var chainId = Guid.NewGuid().ToString();
            var callId = Guid.NewGuid().ToString();
            // The token is read from authService on every send, so a token that is replaced there
            // is used by later requests.
            request.Headers.Authorization = new AuthenticationHeaderValue("UDSLongToken", authService.LongToken);
            request.Headers.Add("x-chain-id", chainId);
            request.Headers.Add("x-call-id", callId);
            Log.Info($"chainId: {chainId}, callId: {callId}, request.Method: {request.Method}, request.RequestUri: {request.RequestUri}");
            var response = await base.SendAsync(request, cancellationToken);
            Log.Info($"chainId: {chainId}, response.StatusCode: {response.StatusCode}");

            // On 401 or 403 a new token is fetched and the request is sent one more time. The
            // second response is returned whatever its status, so there is at most one retry.
            if (response.StatusCode == HttpStatusCode.Unauthorized
                || response.StatusCode == HttpStatusCode.Forbidden)
            {
                Log.Info("Try to refresh token");
                var newToken = await this.authService.GetTokenAsync();

                // An empty new token throws only when the auth service holds an error message.
                if (string.IsNullOrEmpty(newToken))
                {
                    var authError = authService.Auth.ErrorMsg;
                    if (!string.IsNullOrEmpty(authError))
                    {
                        throw new InvalidOperationException(authError);
                    }
                }

                request.Headers.Authorization = new AuthenticationHeaderValue("UDSLongToken", newToken);
                // The rejected response is disposed before the resend, since only the new one goes
                // back to the caller.
                response.Dispose();

                response = await base.SendAsync(request, cancellationToken);
            }

            return response;
        }
    }

    public class ThrottlingDelegatingHandler : AuthHandler
    {
        private readonly SemaphoreSlim throttler;

        public ThrottlingDelegatingHandler(int maxThreads, IAuthService authService) : base(authService)
        {
            throttler = new SemaphoreSlim(maxThreads);
        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The wait happens before the base handler runs, so the token refresh and the retry
            // also happen inside the held slot. A cancelled wait throws before the try block, so
            // nothing is released that was not taken. The finally block releases the slot even
            // when sending throws.
            await this.throttler.WaitAsync(cancellationToken);
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            finally
            {
                throttler.Release();
            }
        }
    }
}
