using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Http.Connections.Client;
using Allanor.WaveManager.Shared.SignalR;
using System.Collections.Concurrent;
using System.Timers;

namespace Allanor.WaveManager.Client.Services.SignalServices
{
    /// <summary>
    /// Manager of the signalR client side, it is possible to subscribe to signals to get notified
    /// </summary>
    public class SignalManager : IDisposable
    {
        /// <summary>
        /// Recreated on every TryStartHubConnectionAsync, so handlers are attached to the new
        /// instance each time.
        /// </summary>
        private HubConnection _hubConnection;
        private Func<Exception?, Task> _hubConnectionClosedHandler;
        private List<Type> _signalTypes = [];
        private HashSet<IListener> _subscribers = [];
        private string _accessToken = string.Empty;
        private NavigationManager _navigationManager;
        public bool IsConnected => _hubConnection.State == HubConnectionState.Connected;
        public event EventHandler? HubConnectionClosed;
        public event EventHandler? HubConnectionUpdated;
        /// <summary>
        /// Pending local signals keyed by type name: a newer signal of the same type is dropped by
        /// TryAdd until the timer flushes the queue.
        /// </summary>
        private ConcurrentDictionary<string, (object, Type)> _webAssemblySignalsToHandle = new();
        private System.Timers.Timer? _handlingWebAssemblySignalsTimer { get; set; }

        /// <summary>
        /// Signal types are discovered once here; types loaded later are not registered.
        /// </summary>
        public SignalManager(NavigationManager _navigationManager)
        {
            this._navigationManager = _navigationManager;
            InitISignalTypes();
            InitializeWebAssemblySignalTimers();
        }

        /// <summary>
        /// Build the signalr connection and asociate signals
        /// </summary>
        private void BuildHubConnection()
        {
            _hubConnection = new HubConnectionBuilder()
                .WithUrl(_navigationManager.ToAbsoluteUri("/clientAlertHub"), options =>
                {
                    // Skipping negotiation is permitted only with the WebSockets transport, so
                    // these two settings must change together.
                    options.SkipNegotiation = true;
                    options.Transports = HttpTransportType.WebSockets;
                    // The token is read when connecting, so SetAccessToken must run before the
                    // connection starts or reconnects.
                    options.AccessTokenProvider = () => Task.FromResult<string?>(_accessToken);
                })
                .WithAutomaticReconnect([          // number of tries for connecting is fixed to 4
                    TimeSpan.FromSeconds(5),       // first attempt in 5 sec
                    TimeSpan.FromSeconds(10),      // second attempt in 10 sec
                    TimeSpan.FromSeconds(15),      // third attempt in 15 sec
                    TimeSpan.FromSeconds(20)       // last attempt in 20 sec
                ])
                .Build();

            // Kept in a field so StopHub can detach it and a deliberate stop does not raise
            // HubConnectionClosed.
            _hubConnectionClosedHandler = async (error) =>
            {
                Console.WriteLine("Hub connection closed due to an error: " + error?.Message);
                HubConnectionClosed?.Invoke(this, EventArgs.Empty);
            };

            _hubConnection.Closed += _hubConnectionClosedHandler;

            _hubConnection.Reconnected += async (connectionId) =>
            {
                Console.WriteLine($"Hub connection reconnected with connectionId {connectionId} at {DateTime.Now}");
                HubConnectionUpdated?.Invoke(this, EventArgs.Empty);
            };

            // for each signal type, attach handler to hubconnection
            AssociateSignalsToHubConnection();
        }

        /// <summary>
        /// Init the list of signal types
        /// </summary>
        private void InitISignalTypes()
        {
            // Only assemblies whose full name contains the shared project name and are already
            // loaded in the domain are scanned.
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(ass => ass.FullName!.Contains("Allanor.WaveManager.Shared")).ToArray();
            foreach (var assembly in assemblies)
            {
                foreach (var tpe in assembly.GetTypes().Where(tpe => tpe.IsAssignableTo(typeof(ISignal)) && !tpe.IsAbstract && tpe.IsClass))
                {
                    _signalTypes.Add(tpe);
                }
            }
        }

        /// <summary>
        /// Associate signals to hubconnection. When a signal is received HandleSignal is called
        /// </summary>
        private void AssociateSignalsToHubConnection()
        {
            if (_hubConnection is not null)
            {
                foreach (var tpe in _signalTypes)
                {
                    // The hub method name is the signal's class name, so the server must send with
                    // the same type name.
                    _hubConnection.On(tpe.Name, [tpe], async e =>
                    {
                        await Task.Run(() =>
                        {
                            HandleSignal(e.FirstOrDefault()!, tpe);
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Init the timer of signals (server side) handling
        /// </summary>
        private void InitializeWebAssemblySignalTimers()
        {
            if (_handlingWebAssemblySignalsTimer == null)
            {
                // Queued local signals are flushed at this interval on a timer thread, not the UI
                // thread.
                _handlingWebAssemblySignalsTimer = new System.Timers.Timer(Allanor.WaveManager.Shared.SignalR.SignalTools.SIGNAL_MANAGING_INTERVALL_MS);
                _handlingWebAssemblySignalsTimer.Elapsed += HandleWebAssemblySignals;
                _handlingWebAssemblySignalsTimer.AutoReset = true;
                _handlingWebAssemblySignalsTimer.Enabled = true;
            }
        }

        public void SetAccessToken(string accessToken)
        {
            _accessToken = accessToken;
        }

        /// <summary>
        /// Get the subscriber of the specified signal using Reflection
        /// </summary>
        private IEnumerable<IListener> GetSubscriberOf(Type tpe)
        {
            // Iterates over a copy so Subscribe or Unsubscribe during dispatch does not break
            // enumeration.
            foreach (var subscriber in _subscribers.ToList())
            {
                var interfaces = subscriber.GetType().GetInterfaces().ToArray();
                foreach (var interf in interfaces)
                {
                    if (interf.IsGenericType)
                    {
                        // A subscriber is matched when it implements a generic IListener whose
                        // first type argument is exactly the signal type; base types do not match.
                        if (typeof(IListener).IsAssignableFrom(interf) && interf.GetGenericArguments()[0] == tpe)
                        {
                            yield return subscriber;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Build hub connection and try to start connection
        /// </summary>
        public async Task<bool> TryStartHubConnectionAsync()
        {
            try
            {
                // The stop is not awaited, so the old connection may still be closing while the
                // new one is built.
                _ = StopHub();
                BuildHubConnection();
                await _hubConnection.StartAsync();
                HubConnectionUpdated?.Invoke(this, EventArgs.Empty);
                Console.WriteLine($"New hub connection started at {DateTime.Now}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error during starting hub connection, error : {ex.Message} at {DateTime.Now}");
            }

            // Always returns false, whether or not the connection started; callers cannot rely on
            // the result.
            return false;
        }

        /// <summary>
        /// Stop hubconnection if it is running, a reconnection is available after stopping hubconnection by Hand or SignalRRequest
        /// </summary>
        public async Task<bool> StopHub()
        {
            // Only a connected hub is stopped; one in a reconnecting state keeps its closed
            // handler.
            if (_hubConnection is not null && _hubConnection.State == HubConnectionState.Connected)
            {
                Console.WriteLine($"Stop the current hub connection at {DateTime.Now}");
                _hubConnection.Closed -= _hubConnectionClosedHandler;
                await _hubConnection.StopAsync();
            }
            return true;
        }

        /// <summary>
        /// Handle the coming signal, using reflection the data of the signal are given to a subscriber of the signal
        /// </summary>
        private void HandleSignal(object signal, Type tpe)
        {
            if (signal is not null)
            {
                foreach (var subscriber in GetSubscriberOf(tpe))
                {
                    // The Handle overload is looked up by the exact signal type; a subscriber
                    // without it is skipped silently.
                    var method = subscriber.GetType().GetMethod("Handle", [tpe]);
                    method?.Invoke(subscriber, [signal]);
                }
            }
        }

        /// <summary>
        /// Handle the web assembly signal locally (Same Machine server and client to have instant GUI response without waiting roundtrip from the server)
        /// </summary>
        public void PublishWebAssemblySignal<T>(T signal)
        {
            try
            {
                var tpe = typeof(T);
                // The cast throws for a signal not implementing ISignal; the catch below turns
                // that into a console message.
                var webAssemblySignal = (ISignal)signal!;
                if (webAssemblySignal is not null)
                {
                    if (webAssemblySignal.MustBeHandledInstantly())
                    {
                        HandleSignal(signal!, tpe);
                    }
                    else
                    {
                        // add signal to list, it will be handled by the timer
                        _webAssemblySignalsToHandle.TryAdd(tpe.Name, (signal!, tpe));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Exception during trying to publish web assembly signal error is : {ex.Message}");
            }
        }

        /// <summary>
        /// Handle all web assembly signals local because not same machine server and client
        /// </summary>
        private void HandleWebAssemblySignals(object? source, ElapsedEventArgs e)
        {
            // Taking a snapshot then clearing lets publishes that arrive during dispatch wait for
            // the next tick.
            var signals = _webAssemblySignalsToHandle.ToList();
            _webAssemblySignalsToHandle.Clear();
            foreach (var signal in signals)
            {
                HandleSignal(signal.Value.Item1, signal.Value.Item2);
                _webAssemblySignalsToHandle.TryRemove(signal.Key, out var removed);
            }
        }

        public void Dispose()
        {
            // DisposeAsync is not awaited; disposal completes in the background.
            _hubConnection?.DisposeAsync();
            _handlingWebAssemblySignalsTimer?.Stop();
            _handlingWebAssemblySignalsTimer?.Dispose();
            _handlingWebAssemblySignalsTimer = null;
        }

        public void Subscribe(IListener model)
        {
            _subscribers.Add(model);
        }

        public void Unsubscribe(IListener model)
        {
            _subscribers.Remove(model);
        }
    }
}
