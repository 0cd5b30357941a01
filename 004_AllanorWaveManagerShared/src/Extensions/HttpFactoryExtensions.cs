/*
 * Creates HttpClient instances from the factory. Two come by fixed client names, configured
 * wherever those names are registered; the third is an unnamed client pointed at a worker server
 * address.
 */
using System.Net.Http;

namespace Allanor.WaveManager.Shared.Extensions
{
    public static class HttpFactoryExtensions
    {
        public static HttpClient GetClientWithAuth(this IHttpClientFactory factory)
        {
            return factory.CreateClient("withauth");
        }

        public static HttpClient GetClientWithoutAuth(this IHttpClientFactory factory)
        {
            return factory.CreateClient("withoutauth");
        }

        public static HttpClient GetWorkerServiceHttpClient(this IHttpClientFactory factory, string workerServerURL)
        {
            //we use HttpClient to connect to worker server
            try
            {
                string url = workerServerURL.StartsWith("http://") ? workerServerURL : "http://" + workerServerURL;
                HttpClient httpClient = factory.CreateClient();
                httpClient.BaseAddress = new Uri(url);
                return httpClient;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
