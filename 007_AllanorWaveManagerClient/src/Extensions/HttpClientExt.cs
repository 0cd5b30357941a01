namespace Allanor.WaveManager.Client.Extensions;

/// <summary>
/// Extensions for HttpClient
/// </summary>
public static class HttpClientExt
{
    /// <summary>
    /// Get the HttpClient with the authentication header, which requires access token
    /// </summary>
    /// <param name="factory">Http client factory</param>
    public static HttpClient GetClientWithAuth(this IHttpClientFactory factory)
    {
        // The name must match a client registered with the factory. Otherwise CreateClient returns
        // an unconfigured client.
        return factory.CreateClient("withauth");
    }

    /// <summary>
    /// Get the HttpClient without the authentication header
    /// </summary>
    /// <param name="factory">Http client factory</param>
    public static HttpClient GetClientWithoutAuth(this IHttpClientFactory factory)
    {
        return factory.CreateClient("withoutauth");
    }
}
