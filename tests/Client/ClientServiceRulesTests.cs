/*
 * Checks that UserService's token refresh and logout return a failed result instead of throwing
 * when every HTTP request fails. UserService gets an IHttpClientFactory whose clients all go
 * through a handler that throws. Its LocalStoreService is built on Blazored.LocalStorage, with the
 * JS interop served by an in-memory dictionary, so the test runs without a browser. A refresh
 * token is stored before the two calls are made.
 */
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Client.Services.Tools;
using Blazored.LocalStorage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.JSInterop;
using Xunit;

namespace Allanor.WaveManager.Tests.Client;

/// <summary>
/// Rules of the client's services that run without a browser: the session calls when the server
/// cannot be reached.
/// </summary>
public class ClientServiceRulesTests
{
    [Fact]
    public async Task Session_TokenRefreshAndLogout_AnswerWithAnErrorWhenTheServerCannotBeReached()
    {
        var browser = new BrowserStorage();
        // The local storage package reaches the browser through the IJSRuntime it resolves from
        // this provider, so registering BrowserStorage as a singleton sends its localStorage calls
        // to the dictionary.
        var localStore = new LocalStoreService(new ServiceCollection().AddBlazoredLocalStorage().AddSingleton<IJSRuntime>(browser).BuildServiceProvider());
        var userService = new UserService(new UnreachableServer(), new SignalManager(null), localStore, NullLogger<UserService>.Instance);
        await localStore.SetRefreshTokenAsync("refresh-token");

        var refresh = await userService.RefreshCurrentUserTokenAPI();
        var logout = await userService.LogoutCurrentUserAPI();

        Assert.False(refresh.IsRefreshed);
        Assert.False(logout.IsLogoutSucceed);
    }

    /// <summary>
    /// A server that cannot be reached: every request fails as a refused connection does.
    /// </summary>
    private class UnreachableServer : HttpMessageHandler, IHttpClientFactory
    {
        /// <summary>
        /// Passing false keeps the handler alive when a created client is disposed, so every client
        /// can share it; the base address is never contacted because SendAsync throws first.
        /// </summary>
        public HttpClient CreateClient(string name) => new(this, false) { BaseAddress = new Uri("http://127.0.0.1/") };

        /// <summary>
        /// HttpRequestException is what HttpClient raises for a refused connection, so the service
        /// sees the same failure as with a real unreachable server.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            throw new HttpRequestException("Connection refused");
    }

    /// <summary>
    /// The browser's localStorage, as the local storage package reaches it through JS interop.
    /// </summary>
    private class BrowserStorage : IJSRuntime
    {
        private readonly Dictionary<string, string> _items = new();

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object[] args) => InvokeAsync<TValue>(identifier, CancellationToken.None, args);

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object[] args)
        {
            // Only the three calls listed here are answered; any other identifier throws with its
            // name, so an unexpected interop call fails the test. getItem yields null for an
            // unknown key.
            object result = identifier switch
            {
                "localStorage.setItem" => _items[(string)args[0]] = (string)args[1],
                "localStorage.getItem" => _items.GetValueOrDefault((string)args[0]),
                "localStorage.hasOwnProperty" => _items.ContainsKey((string)args[0]),
                _ => throw new InvalidOperationException(identifier)
            };
            // A result of another type, such as null from getItem for a missing key, is returned
            // as default(TValue).
            return new ValueTask<TValue>(result is TValue value ? value : default!);
        }
    }
}
