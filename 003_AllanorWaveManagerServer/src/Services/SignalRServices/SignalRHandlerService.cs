/*
 * Batches outgoing signals and pushes them to SignalR clients on a fixed timer. Callers queue
 * signals through AddSignal, and each timer tick takes the queued entries, empties the queue and
 * sends each one either to all clients or to the group named by its endpoint. Both queuing and
 * sending are skipped while the connection tracker reports no clients.
 */
using Microsoft.AspNetCore.SignalR;
using Allanor.WaveManager.Server.Hubs;
using Microsoft.Extensions.Configuration;
using Allanor.WaveManager.Shared.SignalR;
using System.Collections.Concurrent;

namespace Allanor.WaveManager.Server.Services.SignalRServices
{
    public class SignalRHandlerService : ISignalRHandlerService
    {
        public SignalRHandlerService(
                            IHubContext<ClientAlertHub> clientHubContext,
                            ISignalRConnectionTracker signalRConnectionTracker,
                            ILogger<SignalRHandlerService> logger)
        {
            _clientHubContext = clientHubContext;
            _signalRConnectionTracker = signalRConnectionTracker;
            _logger = logger;

            // Starts the timer immediately, so the fields above must already be assigned because
            // SendSignals reads them on every tick.
            Initialize();
        }

        #region private
        private System.Timers.Timer _sendingSignalsTimer { get; set; }
        private readonly IHubContext<ClientAlertHub> _clientHubContext;
        private readonly ISignalRConnectionTracker _signalRConnectionTracker;
        private readonly ILogger<SignalRHandlerService> _logger;
        /// <summary>
        /// Pending signals keyed by signal id, or by id followed by client id for targeted sends;
        /// an empty endpoint means broadcast.
        /// </summary>
        private ConcurrentDictionary<string, (ISignal signal, string associatedEndpoint)> _signalId2SignalEndpoints = new();

        void Initialize()
        {
            // Set up sending signal timer.
            _sendingSignalsTimer = new System.Timers.Timer(SignalTools.SIGNAL_MANAGING_INTERVALL_MS);
            _sendingSignalsTimer.Elapsed += SendSignals;
            // AutoReset makes the timer fire every interval instead of once.
            _sendingSignalsTimer.AutoReset = true;
            _sendingSignalsTimer.Enabled = true;
        }

        void SendSignals(System.Object? source, System.Timers.ElapsedEventArgs e) {

            // With no clients, the queue is left untouched until one connects.
            if (! _signalRConnectionTracker.HasConnections)
            {
                return;
            }

            // Keep ref to signal while resetting signal dictionnary
            var signalEnpoints = _signalId2SignalEndpoints.Values;
            // Values returns a snapshot copy, so clearing afterwards does not empty the collection
            // being looped over.
            _signalId2SignalEndpoints.Clear();

            // Broadcasting signal to all connected signalr clients.
            foreach (var signalEndpoint in signalEnpoints)
            {
                if (string.IsNullOrEmpty(signalEndpoint.associatedEndpoint)) 
                {
                    // The client method name is the signal's runtime type name; sends are started
                    // without awaiting, so the tick returns at once.
                    Task.Run(async () => await _clientHubContext.Clients.All.SendAsync(signalEndpoint.signal.GetType().Name, signalEndpoint.signal)); 
                }
                else 
                {
                    // The endpoint string is used as the group name.
                    Task.Run(async () => await _clientHubContext.Clients.Group(signalEndpoint.associatedEndpoint).SendAsync(signalEndpoint.signal.GetType().Name, signalEndpoint.signal));   
                }
            };
        }
        #endregion

        #region interface
        public void AddSignal(ISignal signal)
        {
            if (!_signalRConnectionTracker.HasConnections) 
            {
                return;
            }
            // TryAdd keeps the first signal for an id until the next tick, and later ones with the
            // same id are ignored.
            _signalId2SignalEndpoints.TryAdd(signal.GetId(), (signal, string.Empty));
        }

        public void AddSignal(ISignal signal, string associatedClientId) 
        {
            if (!_signalRConnectionTracker.HasConnections) 
            {
                return;
            }
            // Appending the client id lets one signal be queued for several clients; for example,
            // id "7" for client "a" gives the key "7a".
            _signalId2SignalEndpoints.TryAdd(signal.GetId() + associatedClientId, (signal, associatedClientId));

        }
        #endregion
    }
}
