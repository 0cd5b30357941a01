using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;

namespace Allanor.WaveManager.Communication.Services.InterServices;

/// <summary>
/// Base class for all client
/// </summary>
public abstract class BaseInterServiceSignalClient : IInterServiceSignalClient
{
    /// <summary>
    /// The inter service connection attempt delay in milliseconds
    /// </summary>
    public const int INTERSERVICE_CONNECTION_ATTEMPT_DELAY_MS = 5000;

    /// <summary>
    /// The inter service connection attempt interval in milliseconds
    /// </summary>
    public const int INTERSERVICE_CONNECTION_ATTEMPT_INTERVAL_MS = 15000;

    /// <summary>
    /// Dictionnary that make association between signals id and method that must be call on signal receive
    /// </summary>
    protected Dictionary<string, List<Action<string, string>>> _signalHandlers = [];

    /// <summary>
    /// private logger
    /// </summary>
    protected readonly ILogger<BaseInterServiceSignalClient> _logger;

    /// <summary>
    /// Time use for retring connection if connection attempt failed
    /// </summary>
    protected System.Timers.Timer _connectionTimer;

    /// <summary>
    /// Witch allow to know if the current client was already connected, it used for log purpose, to specifically send log on initial connection, retries and reconnections
    /// </summary>
    protected bool _isClientAlreadyConnected = false;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="logger"></param>
    public BaseInterServiceSignalClient(ILogger<BaseInterServiceSignalClient> logger)
    {
        _logger = logger;
        // The timer starts enabled in the constructor, so the first connection attempt happens
        // only after the first 15000 ms interval, not at construction.
        _connectionTimer = new System.Timers.Timer(INTERSERVICE_CONNECTION_ATTEMPT_INTERVAL_MS);
        // Elapsed fires on a thread-pool thread and the async lambda is not awaited by the timer,
        // so a slow connection attempt can overlap the next tick.
        _connectionTimer.Elapsed += async (_,_) => await CheckConnectionAsync();
        // AutoReset keeps the check repeating every interval for the life of the client, which is
        // what brings a dropped link back.
        _connectionTimer.AutoReset = true;
        _connectionTimer.Enabled = true;
    }

    /// <summary>
    /// Check that connection is up and trigger a new connection attempt if not
    /// </summary>
    private async Task CheckConnectionAsync()
    {
        _logger.LogDebug("OnConnectionTimerTriggered.");
        // Connection is attempted only when the derived client reports it is down, so ticks are
        // cheap while connected.
        if (!IsConnected()) 
            await TryToConnectAsync();
    }

    /// <summary>
    /// Called when connection attempt succeed
    /// </summary>
    public event EventHandler InterServiceSignalClientReConnected;

    /// <summary>
    /// Allow to register to  for particular signals
    /// </summary>
    /// <typeparam name="TMessage"></typeparam>
    /// <param name="handler"></param>
    public void RegisterSignalHandler<TMessage>(Action<string, string> handler) where TMessage : IInterServiceSignal
    {
        // Signals are keyed by the short type name, so two signal types with the same name in
        // different namespaces share one handler list.
        string signalId = typeof(TMessage).Name;
        if (!_signalHandlers.ContainsKey(signalId))
            _signalHandlers[signalId] = [];

        // Duplicate registrations are kept; the same handler added twice runs twice per signal.
        _signalHandlers[signalId].Add(handler);
    }

    /// <summary>
    /// Handle received message, make the association between signal id and handler
    /// </summary>
    /// <param name="message"></param>
    protected void HandleReceivedMessgae(string message)
    {
        // Malformed JSON is only logged; it never throws out of the receive path.
        var jsonTryParseResult = message.TryDeserialize<InterServiceSignalMessage>();
        if (jsonTryParseResult.Success)
        {
            var interServiceSignalMessage = jsonTryParseResult.Value;
            if(interServiceSignalMessage is not null)
            {
                string signalId = interServiceSignalMessage.Id;
                // Messages whose Id has no registered handler are dropped silently.
                if (_signalHandlers.ContainsKey(signalId))
                {
                    foreach (var handler in _signalHandlers[signalId])
                    {
                        string signalData = interServiceSignalMessage.Payload;
                        string signalAssociatedClientId = interServiceSignalMessage.AssociatedClientId;
                        // Handlers run synchronously in registration order on the receiving
                        // thread; an exception in one stops the remaining handlers for that
                        // message.
                        handler.Invoke(signalData, signalAssociatedClientId);
                    }
                }
            }
        }
        else
        {
            _logger.LogWarning($"InterServiceSignalService : error during parsing rabbit mq message, error is : {jsonTryParseResult.ErrorMessage}");
        }
    }

    /// <summary>
    /// Handle Inter Service Signal Client Reconnection
    /// </summary>
    protected void HandleInterServiceSignalClientReconnection()
    {
        _logger.LogDebug(" Inter service signal client reconnection");
        // Raised only from reconnections, never on the first successful connection.
        InterServiceSignalClientReConnected?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Abstract method to check if client is connection
    /// </summary>
    /// <returns></returns>
    protected abstract bool IsConnected();

    /// <summary>
    /// Abstract method that try to connect
    /// </summary>
    /// <returns></returns>
    protected abstract Task TryToConnectAsync();

    /// <summary>
    /// Abstract MEthod that allow to send a signal to a particular signal
    /// </summary>
    /// <param name="signalMessage"></param>
    /// <param name="sendTo"></param>
    public abstract void Send(InterServiceSignalMessage signalMessage, string sendTo);

    /// <summary>
    /// Abstract Method to send to all signal
    /// </summary>
    /// <param name="signalMessage"></param>
    public abstract void SendToAll(InterServiceSignalMessage signalMessage);
}
