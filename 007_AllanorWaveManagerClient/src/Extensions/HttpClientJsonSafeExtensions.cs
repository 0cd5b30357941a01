using System.Net.Http.Json;
using System.Text.Json;

namespace Allanor.WaveManager.Client.Extensions;

/// <summary>
/// Safe extensions for Http client json
/// </summary>
public static class HttpClientJsonSafeExtensions
{
    /// <summary>
    /// Get json data from a Http client in a safe way, catching HttpRequestException to avoid crashing the app
    /// </summary>
    /// <typeparam name="TValue">Type name of Value</typeparam>
    /// <param name="client">Http client</param>
    /// <param name="requestUri">Request uri</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Json data or default data if an exception occur</returns>
    public static async Task<TValue?> GetFromJsonSafeAsync<TValue>(this HttpClient client, string? requestUri, CancellationToken cancellationToken = default(CancellationToken))
    {
        // Only HttpRequestException is caught. JSON parse errors and cancellation still propagate
        // to the caller.
        try
        {
            return await HttpClientJsonExtensions.GetFromJsonAsync<TValue>(client, requestUri, cancellationToken);
        }
        catch (HttpRequestException ex)
        {
            Console.WriteLine("HttpRequestException : " + ex.Message);
            // The default is null for reference types and zero for value types, so a failed call
            // can't be told apart from a real zero value.
            return default(TValue);
        }
    }

    /// <summary>
    /// Post json data to an API in a safe way, catching HttpRequestException to avoid crashing the app
    /// </summary>
    /// <typeparam name="TValue">Type name of Value</typeparam>
    /// <param name="client">Http client</param>
    /// <param name="requestUri">Request uri</param>
    /// <param name="value">Object to send as value</param>
    /// <param name="options">Json serialization options</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Json response message, else a null Http response message if an exception occur</returns>
    public static async Task<HttpResponseMessage> PostAsJsonSafeAsync<TValue>(this HttpClient client, string? requestUri, TValue value, JsonSerializerOptions? options = null, CancellationToken cancellationToken = default(CancellationToken))
    {
        // A transport failure is caught, but a non-success status code is returned as a normal
        // response.
        try
        {
            return await HttpClientJsonExtensions.PostAsJsonAsync(client, requestUri, value, options, cancellationToken);
        }
        catch (HttpRequestException ex)
        {
            Console.WriteLine("HttpRequestException : " + ex.Message);
            // Despite the non-nullable return type, this returns null on a transport failure, so
            // callers must check for null before using the result.
            return null!;
        }
    }
}
