/*
 * Keeps a cached list of pending products through BaseCachedEnumerableHttpService and listens for
 * group update signals. Because a group change can alter which products belong to a group, it
 * resets and refreshes the cache when one arrives.
 */
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices
{
public class PendingProductService : BaseCachedEnumerableHttpService<PendingProductDTO, PendingProductUpdatedServerSignal, PendingProductUpdatedWebAssemblySignal>
    , IListener<GroupUpdatedWebAssemblySignal>
{
    public static string API_URL { get { return "api/product/pending"; } }

    public PendingProductService(IHttpClientFactory http, SignalManager signalManager, ILogger<ProductService> logger)
           : base(http, signalManager, logger) { }

    public override string GetApiUrl()
    {
        return API_URL;
    }   

    /// <summary>
    /// Products whose GroupId has no value are returned, with the filtering done by the base
    /// class's GetFilteredItemsAsync.
    /// </summary>
    public async Task<PendingProductDTO[]> GetUnassociatedPendingProductsAsync()
    {
        return await GetFilteredItemsAsync(pp => !pp.GroupId.HasValue);
    }

    /// <summary>
    /// The cache is reset first so the following refresh rebuilds it after the group change.
    /// </summary>
    public async void Handle(GroupUpdatedWebAssemblySignal obj)
    {
        ResetCache();
        await RefreshCacheAsync();
    }
}
}
