using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Services.HttpServices
{
    /// <summary>
    /// Base for services that keep one list of DTO items in memory, clear it when SERVER_SIGNAL
    /// arrives and publish WASM_SIGNAL after each successful load.
    /// </summary>
    public abstract class BaseCachedEnumerableHttpService<DTO, SERVER_SIGNAL, WASM_SIGNAL> : BaseCachedHttpService
                                                            , IBaseHttpService
                                                            , IListener<SERVER_SIGNAL>
        where DTO : class
        where SERVER_SIGNAL : ISignal, new()
        where WASM_SIGNAL : ISignal, new()
    {
        /// <summary>
        /// Null means "not loaded yet"; an empty array means the server returned nothing, so both
        /// states must stay distinct.
        /// </summary>
        protected DTO[]? _cache;

        // The constructor injects the HTTP client, the singleton signal service and the logger
        public BaseCachedEnumerableHttpService(IHttpClientFactory http, SignalManager signalManager, ILogger logger) : base(http, signalManager, logger)
        {
        }

        public override void ResetCache()
        {
            _cache = null;
            // Dropping the task as well as the data makes the next refresh start a new request
            // instead of returning a load begun before the reset.
            _loadingCacheTask = null; // Forces a reload on the next call to RefreshCacheAsync
        }

        /// <summary>
        /// Loads the cache only once, no matter how many concurrent calls are made.
        /// </summary>
        public override Task RefreshCacheAsync()
        {
            // Once loaded, callers get the cached list with no network call until ResetCache runs.
            if (_cache is not null)
            {
                return Task.CompletedTask;
            }

            // If a load is already in progress (by another thread), we return it
            if (_loadingCacheTask is not null)
            {
                // Concurrent callers share the same pending task, so only one request is sent
                // while a load is in flight.
                return _loadingCacheTask;
            }

            // We start loading for the first time
            _loadingCacheTask = LoadCacheAsync();
            return _loadingCacheTask;
        }

        // The actual load (executed only once)
        private async Task LoadCacheAsync()
        {
            try
            {
                // Guards against a load started after another one has already filled the cache.
                if (_cache is not null)
                {
                    return;
                }

                var data = await GetAllItemsAPI();
                if (data is null)
                {
                    // A null result is stored as an empty array, so later reads see "loaded, no
                    // items" rather than triggering another request.
                    data = [];
                }
                // The derived hook runs before the cache is assigned, so it sees the new data
                // while readers still see the old state; if it throws, the cache stays null and
                // the next refresh retries.
                await HandleCacheRefreshAsync(data);
                _cache = data;

                // Publish the Wasm signal that the cache was refreshed.
                // Other services may be waiting for this signal.
                _signalManager.PublishWebAssemblySignal(new WASM_SIGNAL());
            }
            finally
            {
                // Cleared on success and on failure alike, so a failed load does not block later
                // attempts.
                _loadingCacheTask = null; // The load is over, we are ready for a new one if ResetCache() is called
            }
        }

        // Derived classes may override this method to handle cache refresh logic.
        public virtual Task HandleCacheRefreshAsync(DTO[] cache)
        {
            return Task.CompletedTask;
        }

        public async Task<DTO[]> GetAllItemsAsync()
        {
            await RefreshCacheAsync();
            // Returns a copy, so callers that change the array do not alter the cache.
            return _cache?.ToArray() ?? [];
        }

        public async Task<DTO[]> GetFilteredItemsAsync(Func<DTO, bool> predicate)
        {
            await RefreshCacheAsync();
            // Relies on the refresh having filled the cache; the result is a new array, empty when
            // nothing matches.
            return _cache!.Where(predicate)?.ToArray() ?? [];
        }
        
        public async Task<DTO[]> GetAllItemsAPI()
        {
            // A missing URL falls back to an empty string, and a null body becomes an empty array.
            return await _http.GetClientWithAuth().GetFromJsonSafeAsync<DTO[]>(GetApiUrl() ?? "") ?? [];
        }

        public async Task<CreateOperationResponseDTO?> CreateItemAPI(DTO setting)
        {
            var response = await _http.GetClientWithAuth().PostAsJsonAsync(GetApiUrl() ?? "", setting);
            // Returns null on any non-success status instead of throwing, so callers must check
            // for null.
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<CreateOperationResponseDTO>() : null;
        }

        public async Task<UpdateOperationResponseDTO?> UpdateItemAPI(DTO setting)
        {
            var response = await _http.GetClientWithAuth().PutAsJsonAsync(GetApiUrl() ?? "", setting);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>() : null;
        }

        public async Task<DeleteOperationResponseDTO?> DeleteItemAPI(int id)
        {
            var response = await _http.GetClientWithAuth().DeleteAsync($"{GetApiUrl()}/{id}");
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<DeleteOperationResponseDTO>() : null;
        }

        public async Task<DeleteOperationResponseDTO?> DeleteItemAPI(string id)
        {
            var response = await _http.GetClientWithAuth().DeleteAsync(GetApiUrl() + "/" + id);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<DeleteOperationResponseDTO>() : null;
        }

        public async Task<DeleteMultipleOperationResponseDTO?> DeleteMultipleItemsAPI(string[] itemIds)
        {
            var dto = new MultipleItemRequestDTO() { ItemIds = itemIds };
            // The ids travel in the query string built by the request DTO, not in a body.
            var response = await _http.GetClientWithAuth().DeleteAsync(GetApiUrl() + "/multiple?" + dto.RequestUrl);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<DeleteMultipleOperationResponseDTO>() : null;
        }

        public async Task<DeleteMultipleOperationResponseDTO?> DeleteAllItemsAPI()
        {
            // A DELETE on the base URL with no id targets every item.
            var response = await _http.GetClientWithAuth().DeleteAsync(GetApiUrl() ?? "");
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<DeleteMultipleOperationResponseDTO>() : null;
        }

        public async Task<ResetOperationResponseDTO?> ResetItemsAPI()
        {
            var response = await _http.GetClientWithAuth().DeleteAsync(GetApiUrl() + "/reset");
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ResetOperationResponseDTO>() : null;
        }        
    
        /// <summary>
        /// Called when a server signal is received indicating that the cache should be refreshed.
        /// </summary>
        public async void Handle(SERVER_SIGNAL obj)
        {
            // Resetting first guarantees the refresh goes to the server instead of returning the
            // stale list.
            ResetCache(); // Reset cache à chaque réception de SERVER_SIGNAL pour garantir que les données sont à jour.
            await RefreshCacheAsync();
        }
    }
}
