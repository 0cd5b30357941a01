/*
 * Attaches a bearer token read from LocalStoreService to each outgoing request. When the response
 * is not successful, it asks SessionHandler to resolve the status code, and if that returns true
 * it sends the same request through this handler again. Any exception from the inner pipeline is
 * logged and turned into a 503 response rather than thrown.
 */
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Client.Handlers;

namespace Allanor.WaveManager.Client;

public class AuthorizedMessageHandler : DelegatingHandler
{
    private readonly LocalStoreService _localStoreService;
    private readonly SessionHandler _sessionHandler;
    private const string HeaderAuthorizationItem = "Authorization";

    public AuthorizedMessageHandler(
        LocalStoreService localSettings,
        SessionHandler sessionHandler)
    {
        _localStoreService = localSettings;
        _sessionHandler = sessionHandler;
    }

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        var token = await _localStoreService.GetAccessTokenAsync();
        if (!string.IsNullOrEmpty(token))
        {
            // On a resend the request still carries the header from the previous pass, so removing
            // it first keeps a single Authorization value holding the freshly read token.
            if (request.Headers.Contains(HeaderAuthorizationItem)) request.Headers.Remove(HeaderAuthorizationItem);
            request.Headers.Add(HeaderAuthorizationItem, $"Bearer {token}");
        }

        try
        {
            var response = await base.SendAsync(request, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                Console.WriteLine($"SendAsync : An error has occurred, error: {response.StatusCode} URI : {request.RequestUri!.ToString()} try to resolve error");
                // Recursing into this SendAsync rather than base.SendAsync reads the token again,
                // so a token changed by the session handler is used on the retry.
                if (await _sessionHandler.TryToHandleErrorHttpCode(request.RequestUri!.ToString(), response.StatusCode))
                    return await SendAsync(request, cancellationToken);
            }

            return response;
        }
        catch (Exception e)
        {
            Console.WriteLine("Error during sending HTTP/HTTPS request, error " + e.Message);
            // Callers receive a 503 status instead of an exception, so failures show up only
            // through the status code.
            return new HttpResponseMessage(System.Net.HttpStatusCode.ServiceUnavailable);
        }
    }
}
