using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using System.Net;
using System.Timers;

namespace Allanor.WaveManager.Client.Handlers;

/// <summary>
/// This handler ensures that the token is refreshed in case of expiration while the user is logged and the connection to the hub is open
/// </summary>
public class SessionHandler
{
    /// <summary>
    /// The timer fires every 15 s. Together with the 60 s margin below, a refresh is tried several
    /// times before the token expires.
    /// </summary>
    public static int TOKEN_REFRESH_INTERVALL_MS = 15000;                                   // interval to try to refresh the token
    public static int TOKEN_REFRESH_BEFORE_EXPIRATION_DELAY_S = 60;                         // time to refresh the token before expiration in seconds

    private readonly NavigationManager _navigationManager;
    private readonly LocalStoreService _localStoreService;
    private readonly IAuthorizationService _authorizationService;
    private readonly AuthenticationStateProvider _authenticationStateProvider;
    private readonly SignalManager _signalManager;
    private readonly UserService _userService;

    private System.Timers.Timer? _tokenRefreshTimer;
    private DateTime _currentAccessTokenExpirationDateTime_Utc;
    private bool _isTokenRefreshInProgress;

    #region constructor

    public SessionHandler(
        NavigationManager navigationManager,
        LocalStoreService localStoreService,
        IAuthorizationService authorizationService,
        AuthenticationStateProvider authenticationStateProvider,
        SignalManager signalManager,
        UserService userService
        )
    {
        _navigationManager = navigationManager;
        _localStoreService = localStoreService;
        _authorizationService = authorizationService;
        _authenticationStateProvider = authenticationStateProvider;
        _signalManager = signalManager;
        // Any close of the hub connection logs the user out through onHubConnectionClosed.
        _signalManager.HubConnectionClosed += onHubConnectionClosed;
        _userService = userService;
    }

    #endregion constructor

    #region methods

    /// <summary>
    /// login the current user
    /// </summary>
    public async Task LoginAsync()
    {
        await _localStoreService.SetSessionErrorMessageAsync(string.Empty);
        _navigationManager.NavigateTo("/", true);
    }

    /// <summary>
    /// Logout the current user, clear the local storage, set an error message if any and redirect to the account page
    /// </summary>
    /// <param name="dueToAnErrorOccured">True if the logout is due to an error</param>
    /// <param name="error">Error message if any</param>
    public async Task LogoutAsync(bool dueToAnErrorOccured, string error = "")
    {
        // When logging out because of an error, the server logout call is skipped. The session is
        // treated as already invalid.
        if(!dueToAnErrorOccured)
            await _userService.LogoutCurrentUserAPI();
        await _localStoreService.ClearAsync();
        // The message is written after ClearAsync, so the clear does not wipe it before the
        // account page reads it.
        await _localStoreService.SetSessionErrorMessageAsync(error);
        _tokenRefreshTimer?.Stop();
        _tokenRefreshTimer?.Dispose();
        // Resetting the timer to null lets a later HandleHubConnection create a fresh one.
        _tokenRefreshTimer = null;
        await _signalManager.StopHub();
        // Passing true forces a full page reload, which discards the in-memory client state.
        _navigationManager.NavigateTo($"/{"Account"}/{0}", true);
    }

    /// <summary>
    /// Handle the connection to the hub
    /// </summary>
    /// <returns></returns>
    public async Task HandleHubConnection()
    {
        string accessToken = await _localStoreService.GetAccessTokenAsync();
        long accessTokenExpiration = await _localStoreService.GetAccessTokenExpirationAsync();
        // The stored expiration is a DateTime.ToBinary value in UTC, and the refresh check
        // compares it against DateTime.UtcNow.
        _currentAccessTokenExpirationDateTime_Utc = DateTime.FromBinary(accessTokenExpiration);
        // The timer is created only once per session. Later calls, such as after a token refresh,
        // only update the expiration and the hub token.
        if (_tokenRefreshTimer == null)
        {
            _tokenRefreshTimer = new System.Timers.Timer(TOKEN_REFRESH_INTERVALL_MS);
            _tokenRefreshTimer.Elapsed += TryRefreshCurrentUserTokenAPI;
            _tokenRefreshTimer.AutoReset = true;
            _tokenRefreshTimer.Enabled = true;
        }
        _signalManager.SetAccessToken(accessToken);
        await _signalManager.TryStartHubConnectionAsync();
    }

    /// <summary>
    /// Check if the current user has a specific policy
    /// </summary>
    /// <param name="policyName">Policy name</param>
    /// <returns>True if the user has the policy</returns>
    public async Task<bool> IsUserPolicyValidAsync(string policyName)
    {
        var authenticationState = await _authenticationStateProvider.GetAuthenticationStateAsync();
        var isAuthorized = await _authorizationService.AuthorizeAsync(authenticationState.User, policyName);
        return isAuthorized.Succeeded;
    }

    /// <summary>
    /// Handle the error http code
    /// </summary>
    /// <param name="uri">Called URI</param>
    /// <param name="responseCode">Response code</param>
    /// <returns>True if the error is handled</returns>
    public async Task<bool> TryToHandleErrorHttpCode(string uri, HttpStatusCode responseCode)
    {
        var error = responseCode switch
        {
            HttpStatusCode.NotFound => "The requested resource was not found",
            HttpStatusCode.Unauthorized => (await _userService.RefreshCurrentUserTokenAPI()).IsRefreshed ? string.Empty : "Your session has expired. Please log in again to continue",
            HttpStatusCode.Forbidden => "You are not authorized to access this resource",
            _ => $"Something went wrong, HTTP status code : {responseCode}"
        };

        // if error is empty, then return true
        if (string.IsNullOrEmpty(error))
        {
            // Only a successful refresh returns true. Every other status code leads to a logout.
            return true;
        }

        Console.WriteLine($"{nameof(SessionHandler)} : An error has occurred, error: {error} URI : {uri}");

        await LogoutAsync(true, error);

        return false;
    }

    /// <summary>
    /// Try to refresh token
    /// </summary>
    /// <param name="source">Source</param>
    /// <param name="e">Event args</param>
    public void TryRefreshCurrentUserTokenAPI(Object? source, ElapsedEventArgs e)
    {
        // The work is fire-and-forget, so the timer callback returns immediately and any exception
        // is not observed by the timer.
        Task.Run(async () =>
        {
            // The flag skips ticks that arrive while a refresh call is still pending.
            if (!_isTokenRefreshInProgress)
            {
                // An expiration that has already passed gives a negative value here, so it also
                // triggers a refresh.
                if ((_currentAccessTokenExpirationDateTime_Utc - DateTime.UtcNow).TotalSeconds < TOKEN_REFRESH_BEFORE_EXPIRATION_DELAY_S)
                {
                    _isTokenRefreshInProgress = true;
                    var ret = await _userService.RefreshCurrentUserTokenAPI();
                    if (ret.IsRefreshed)
                    {
                        await HandleHubConnection();
                    }
                    // The flag is cleared even when the refresh fails, so the next tick retries.
                    _isTokenRefreshInProgress = false;
                }
            }
        });
    }

    #endregion methods

    #region eventHandlers

    /// <summary>
    /// Event handler when the hub connection is closed
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event args</param>
    public async void onHubConnectionClosed(object? sender, EventArgs e)
    {
        await LogoutAsync(true, "Your session has expired. Please log in again to continue");
    }

    #endregion eventHandlers
}
