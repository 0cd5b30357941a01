using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Services.HttpServices
{
    /// <summary>
    /// Shared base for cached services: reloads on hub (re)connection and on
    /// DatabaseResetServerSignal, and unsubscribes on Dispose.
    /// </summary>
    public abstract class BaseCachedHttpService : IBaseHttpService
        , IListener<DatabaseResetServerSignal>
        , IDisposable
    {
        protected readonly SignalManager _signalManager;
        protected readonly ILogger _logger;
        protected readonly IHttpClientFactory _http;

        // On remplace un booléen de protection par la Task elle-même
        protected Task? _loadingCacheTask;

        public abstract string? GetApiUrl();

        // The constructor injects the HTTP client, the singleton signal service and the logger
        public BaseCachedHttpService(IHttpClientFactory http, SignalManager signalManager, ILogger logger)
        {
            _signalManager = signalManager;
            // Subscribing in the constructor means every instance receives signals from creation
            // until Dispose.
            _signalManager.Subscribe(this); // This service subscribes to event
            _signalManager.HubConnectionUpdated += OnHubConnectionUpdated;
            _http = http;
            _logger = logger;
        }

        public abstract void ResetCache();
        public abstract Task RefreshCacheAsync();

        /// <summary>
        /// When a client hub connects or reconnects, the local cache is resetted and refreshed.
        /// </summary>
        public virtual async void OnHubConnectionUpdated(object? sender, EventArgs e)
        {
            try
            {
                // The cache is reset before refreshing because data may have changed while the
                // connection was down.
                ResetCache();
                await RefreshCacheAsync();
            }
            catch (Exception ex)
            {
                // As an async void handler, an uncaught exception here would not reach the event
                // raiser, so it is written out instead.
                Console.WriteLine(ex);
            }
        }

        public async void Handle(DatabaseResetServerSignal obj)
        {
            ResetCache(); // Reset cache à chaque réception de DatabaseResetServerSignal pour garantir que les données sont à jour.
            await RefreshCacheAsync();
        }

        public void Dispose()
        {
            // Only the signal subscription is removed; the HubConnectionUpdated handler stays
            // attached.
            _signalManager.Unsubscribe(this);
        }
    }    
}
