using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Threading.Tasks;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using System.Net.Http.Json;

namespace Allanor.WaveManager.Client.Services.HttpServices
{
    /// <summary>
    /// Same caching scheme as the list service, but for a single current item read from the
    /// "/Current" endpoint.
    /// </summary>
    public abstract class BaseCachedUnitaryHttpService<DTO, SERVER_SIGNAL, WASM_SIGNAL> : BaseCachedHttpService
                                                            , IBaseHttpService
                                                            , IListener<SERVER_SIGNAL>
        where DTO : class
        where SERVER_SIGNAL : ISignal, new()
        where WASM_SIGNAL : ISignal, new()
    {
        /// <summary>
        /// Null means "not loaded"; a null API result leaves it null, so every later refresh asks
        /// the server again.
        /// </summary>
        private DTO? _cache;

        // The constructor injects the HTTP client, the singleton signal service and the logger
        public BaseCachedUnitaryHttpService(IHttpClientFactory http, SignalManager signalManager, ILogger logger) : base(http, signalManager, logger)
        {
        }

        public override void ResetCache()
        {
            _cache = null;
            // Clearing the task too makes the next refresh issue a new request.
            _loadingCacheTask = null; // Forces a reload on the next call to RefreshCacheAsync
        }

        // La méthode publique (thread-safe et intelligente)
        public override Task RefreshCacheAsync()
        {
            // 1. Si les données sont déjà là, on a fini (Succès immédiat)
            if (_cache is not null)
            {
                return Task.CompletedTask;
            }

            // 2. Si une tâche est déjà en cours (par un autre thread), on retourne celle-là
            if (_loadingCacheTask is not null)
            {
                // Concurrent callers await the same in-flight load.
                return _loadingCacheTask;
            }

            // 3. Sinon, on lance le chargement pour la première fois
            _loadingCacheTask = LoadCacheAsync();
            return _loadingCacheTask;
        }

        // La vraie méthode de chargement (privée)
        private async Task LoadCacheAsync()
        {
            try
            {
                // Skips the request if another load already filled the cache.
                if (_cache is not null) { return; }

                // WASM_SIGNAL is published even when the server returns no item.
                _cache = await GetCurrentItemAPI();

                // Publish the Wasm signal that the cache was refreshed.
                // Other services may be waiting for this signal.
                _signalManager.PublishWebAssemblySignal(new WASM_SIGNAL());
            }
            finally
            {
                // Released on success and failure, so a failed load can be retried.
                _loadingCacheTask = null; // On libère le verrou si ResetCache est appelé
            }
        }

        public async Task<DTO?> GetCurrentItemAsync()
        {
            await RefreshCacheAsync();
            // Returns the cached instance itself, not a copy, so changes made by callers affect
            // the cache.
            return _cache;
        }
        public async Task<DTO?> GetCurrentItemAPI()
        {
            return await _http.GetClientWithAuth().GetFromJsonSafeAsync<DTO?>(GetApiUrl() + "/Current");
        }

        public async Task<UpdateOperationResponseDTO?> UpdateItemAPI(DTO setting)
        {
            var response = await _http.GetClientWithAuth().PutAsJsonAsync(GetApiUrl() ?? "", setting);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>() : null;
        }
        public async Task<ResetOperationResponseDTO?> ResetItemAPI()
        {
            var response = await _http.GetClientWithAuth().DeleteAsync(GetApiUrl() + "/reset");
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ResetOperationResponseDTO>() : null;
        }

        /// <summary>
        /// Called when a server signal is received indicating that the cache should be refreshed.
        /// </summary>
        public async void Handle(SERVER_SIGNAL obj)
        {
            // Resetting before refreshing forces a new request rather than reusing the current
            // item.
            ResetCache(); // Reset cache à chaque réception de SERVER_SIGNAL pour garantir que les données sont à jour.
            await RefreshCacheAsync();
        }

        /// <summary>
        /// Hides the base Dispose; a call made through the base type or IDisposable runs the base
        /// version instead.
        /// </summary>
        public new void Dispose()
        {
            _signalManager.Unsubscribe(this);
        }
    }
}
