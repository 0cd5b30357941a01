/*
 * Holds the HTTP client factory and logger shared by uncached services, and leaves the endpoint
 * URL to each subclass.
 */
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.Extensions.Logging;
using System.Net.Http;

namespace Allanor.WaveManager.Client.Services.HttpServices
{
    public abstract class BaseOnDemandHttpService : IBaseHttpService
    {
        protected readonly ILogger _logger;
        protected readonly IHttpClientFactory _http;

        /// <summary>
        /// The list reads replace a null result with an empty string.
        /// </summary>
        public abstract string? GetApiUrl();

        public BaseOnDemandHttpService(IHttpClientFactory http, ILogger logger)
        {
            _http = http;
            _logger = logger;
        }
    }
}
