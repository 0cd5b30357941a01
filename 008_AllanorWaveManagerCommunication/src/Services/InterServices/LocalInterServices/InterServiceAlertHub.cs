using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Communication.Services.InterServices.LocalInterServices;
/// <summary>
/// LocalAlertHub that brodcast Alerts to all components
/// </summary>
public class InterServiceAlertHub : Hub
{
    /// <summary>
    /// The hub endpoint called on InterServiceAlertHub
    /// </summary>
    public const string INTERSERVICE_ALERT_HUB_ENDPOINT = "/interServiceAlertHub";
}

/// <summary>
/// the signalR Inter service signal client to send and receive signal
/// </summary>
public class SignalRInterServiceSignalClient : BaseInterServiceSignalClient
{
    public const string GENERIC_ASSEMBLY_NAME = "Allanor.WaveManager.Server";
    public const string INTERSERVICE_SIGNAL_METHOD_NAME = "InterServiceSignal";
    public readonly IHubContext<InterServiceAlertHub> _interServiceHubContext;

    private readonly string _signalRRemoteUrl;
    private HubConnection _hubConnection;
    private readonly string _signalRClientId;
    private bool _isGeneric = true;

    public SignalRInterServiceSignalClient(ILogger<SignalRInterServiceSignalClient> logger, IHubContext<InterServiceAlertHub> interServiceHubContext) : base(logger)
    {
        _interServiceHubContext = interServiceHubContext;

        // With no entry assembly the client falls back to the generic name and so behaves as the
        // generic server.
        string assemblyName = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? GENERIC_ASSEMBLY_NAME;
        // The generic process hosts the hub itself, so it dispatches its own broadcasts locally
        // as well as to its hub clients.
        _isGeneric = assemblyName == GENERIC_ASSEMBLY_NAME;
        _signalRRemoteUrl = LaunchSettingService.GetInterServiceRemoteEndpointUrl(assemblyName);
        // WithAutomaticReconnect covers transient drops; the base timer still retries when the
        // first start fails or reconnection gives up and the state stays disconnected.
        _hubConnection = new HubConnectionBuilder().WithUrl(_signalRRemoteUrl + InterServiceAlertHub.INTERSERVICE_ALERT_HUB_ENDPOINT).WithAutomaticReconnect().Build();

        // The function who will be triggered when the a signal is received
        // Register signals
        _hubConnection.On<string>(INTERSERVICE_SIGNAL_METHOD_NAME, interServiceMessage => 
            {
                HandleReceivedMessgae(interServiceMessage);
            });

        // Connection closed event handler
        _hubConnection.Closed += async (error) =>
        {
            _logger.LogWarning("Hub connection closed due to an error: " + error?.Message);
        };

        // Reconnected event handler
        _hubConnection.Reconnected += async (connectionId) =>
        {
            _logger.LogWarning("Hub connection reconnected with connectionId " + connectionId + " at " + DateTime.Now);
        };
    }

    /// <summary>
    /// Return if the client is connection on not
    /// </summary>
    /// <returns></returns>
    protected override bool IsConnected()
    {
        return _hubConnection != null && (_hubConnection?.State == HubConnectionState.Connected);
    }

    /// <summary>
    /// Try tp connect to the remote endpoint
    /// </summary>
    /// <returns></returns>
    protected override async Task TryToConnectAsync()
    {
        try
        {
            _logger.LogDebug("Try To Connect To SignalR Hub");
            await _hubConnection.StartAsync();
            // The flag is set after the first success, so the reconnection event is raised only
            // for the second and later successful starts.
            if (_isClientAlreadyConnected)
                HandleInterServiceSignalClientReconnection();
            _isClientAlreadyConnected = true;
        }
        catch (Exception ex)
        {
            _logger.LogError("Error during connecting to  the remote signalr endpoint, error " + ex.Message);
        }
    }

    /// <summary>
    /// Method to send a signal to all clients
    /// </summary>
    /// <param name="signalMessage"></param>
    public override void SendToAll(InterServiceSignalMessage signalMessage)
    {
        _logger.LogInformation("➡ Signal envoyé : {Id} | Payload: {Payload}", signalMessage.Id, signalMessage.Payload);
        // In the generic process the broadcast is also handled in-process, then pushed to the
        // remote hub clients.
        if (_isGeneric)
            HandleReceivedMessgae(System.Text.Json.JsonSerializer.Serialize(signalMessage));
        Task.Run(async () => await _interServiceHubContext.Clients.All.SendAsync(INTERSERVICE_SIGNAL_METHOD_NAME, System.Text.Json.JsonSerializer.Serialize(signalMessage))).Wait();
    }

    /// <summary>
    /// Method to send Send a signal to a particular signal
    /// </summary>
    /// <param name="signalMessage"></param>
    /// <param name="sendTo"></param>
    public override void Send(InterServiceSignalMessage signalMessage, string sendTo)
    {
        // sendTo is not used: the signal goes to every hub client, and the generic process does
        // not handle it locally.
        Task.Run(async () => await _interServiceHubContext.Clients.All.SendAsync(INTERSERVICE_SIGNAL_METHOD_NAME, System.Text.Json.JsonSerializer.Serialize(signalMessage))).Wait();
    }
}
