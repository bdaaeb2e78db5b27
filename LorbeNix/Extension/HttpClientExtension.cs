/*
 * Prepares an HttpClient's default headers for an authenticated call: the long token as a
 * UDSLongToken authorization header, plus fresh chain and call ids.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using LorbeNix.Dto.Authorization;

namespace LorbeNix.Extension
{
    public static class HttpClientExtension
    {
        public static bool SetCommonHttpHeaders(this HttpClient httpClient, AuthResponse auth)
        {
            // With an empty token the headers are left as they were and false is returned, which
            // the callers shown use to skip the request.
            if (!string.IsNullOrEmpty(auth.LongToken))
            {
                // Cleaning headers just to be sure that's empty
                httpClient.DefaultRequestHeaders.Clear();

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("UDSLongToken", auth.LongToken);
                // The ids are generated once per call, so every later request sent with this
                // client carries the same pair.
                httpClient.DefaultRequestHeaders.Add("x-chain-id", Guid.NewGuid().ToString());
                httpClient.DefaultRequestHeaders.Add("x-call-id", Guid.NewGuid().ToString());

                return true;
            }

            return false;
        }
    }
}
