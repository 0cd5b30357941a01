/*
 * Wraps HttpClient JSON calls so that an HttpRequestException is written to the console and
 * becomes a default result instead of being thrown. Other exceptions, such as JSON parse errors or
 * cancellation, still reach the caller.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Shared.Extensions
{
    public static class HttpClientJsonSafeExtensions
    {
        public static async Task<TValue> GetFromJsonSafeAsync<TValue>(this HttpClient client, string requestUri, CancellationToken cancellationToken = default)
        {
            try
            {
                // GetFromJsonAsync throws HttpRequestException for a non-success status, so a 404
                // returns default(TValue) just as a network failure does.
                var response = await client.GetFromJsonAsync<TValue>(requestUri, cancellationToken);
                return response;
            }
            catch (HttpRequestException e)
            {
                Console.WriteLine("HttpRequestException : " + e.Message);
                return default;
            }
        }

        public static async Task<HttpResponseMessage> PostAsJsonSafeAsync<TValue>(this HttpClient client, string requestUri, TValue value, JsonSerializerOptions? options = null, CancellationToken cancellationToken = default)
        {
            try
            {
                // PostAsJsonAsync returns non-success responses without throwing, so callers get
                // those as normal responses but get null on a transport failure and must check for
                // it.
                HttpResponseMessage response = await client.PostAsJsonAsync(requestUri, value, options, cancellationToken);
                return response;
            }
            catch (HttpRequestException e)
            {
                Console.WriteLine("HttpRequestException : " + e.Message);
                return null!;
            }
        }

    }
}
