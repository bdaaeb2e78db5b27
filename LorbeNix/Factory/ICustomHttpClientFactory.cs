/*
 * Creates HttpClient instances: one with a timeout and thread limit, and one for authentication.
 */
using System;
using System.Net.Http;

namespace LorbeNix.Factory
{
    public interface ICustomHttpClientFactory
    {
        HttpClient CreateSemaphoreHttp(TimeSpan timeout, int maxThreads);
        HttpClient CreateAuthHttp(TimeSpan timeout);
    }
}
