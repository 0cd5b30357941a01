/*
 * Client-side access to products: it keeps a cached product list through its base class, narrows
 * it to the group selection held in local storage, and wraps the product REST endpoints under
 * api/product. When a product cache array is passed to HandleCacheRefreshAsync, every product that
 * is not yet deployed is flagged, and the status handler applies the same rule to each status it
 * accepts. A remote discovery result is held in a field between GetRemoteProductsAPI and
 * SaveRemoteProductsAPI, so saving depends on a discovery having run first. The signal handlers
 * patch cached products in place and then publish WebAssembly signals so views reload.
 */
using Allanor.WaveManager.Client.Components.RemoteDiscoveryComponents.ViewModel;
using Allanor.WaveManager.Client.Handlers;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.DTO.Actions;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Groups;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Status;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;

namespace Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;

/// <summary>
/// Besides the cached HTTP base, the class listens for server status and license signals and for
/// local group changes; each Handle method below is one of those entry points.
/// </summary>
public class ProductService : BaseCachedEnumerableHttpService<ProductDTO, ProductUpdatedServerSignal, ProductUpdatedWebAssemblySignal>,
                              IListener<ProductStatusUpdatedServerSignal>,
                              IListener<ProductLicenseUpdatedServerSignal>,
                              IListener<GroupUpdatedWebAssemblySignal>
{
    /// <summary>
    /// Products found by the last remote discovery.
    /// </summary>
    private DiscoveredProductDTO[] _remoteProducts = [];

    #region Attributes
    private readonly LocalStoreService _localStoreService;
    private readonly GroupService _groupService;
    private readonly ILicensedFeatureManager _licensedFeatureManager;
    #endregion


    #region Properties
    /// <summary>
    /// Base path for every product endpoint below, reached through GetApiUrl; remote discovery is
    /// the one call that posts elsewhere.
    /// </summary>
    public static string API_URL { get => "api/product"; }
    #endregion

    public ProductService(IHttpClientFactory http, SignalManager signalManager, ILogger<ProductService> logger,
                          LocalStoreService localSrvce, GroupService grpSrvce, ILicensedFeatureManager licensedFeatureManager) : base(http, signalManager, logger)
    {
        _groupService = grpSrvce;
        _localStoreService = localSrvce;
        _licensedFeatureManager = licensedFeatureManager;
    }

    #region Overrides Methods
    public override string GetApiUrl() => API_URL;
    /// <summary>
    /// The refreshed cache array is updated in place by UpdateDeploymentStatusesAsync, so callers
    /// see the deployment flags without a copy being made.
    /// </summary>
    public override async Task HandleCacheRefreshAsync(ProductDTO[] cache) => await UpdateDeploymentStatusesAsync(cache);
    /// <summary>
    /// For each product, a null DeploymentState or Deployed leaves it untouched; any other state
    /// adds DeploymentRequested to the existing warning flags (the |= keeps them) and overwrites
    /// the configuration states with NotConfigured.
    /// </summary>
    public Task UpdateDeploymentStatusesAsync(ProductDTO[] products)
    {
        foreach (var product in products)
        {
            if (product.DeploymentState.HasValue && product.DeploymentState.Value != EDeploymentState.Deployed)
            {
                product.CurrentStatus.WarningStates |= EProductWarningState.DeploymentRequested;
                product.CurrentStatus.ConfigurationStates = EProductConfigurationState.NotConfigured;
            }
        }
        // All work is synchronous, so an already completed task is returned to fit the async
        // override.
        return Task.CompletedTask;
    }
    #endregion

    #region Custom Service Methods
    public async Task<int> GetAllProductsNumberAsync() => (await GetAllItemsAsync()).Count();
    /// <summary>
    /// A product with a null GroupId belongs to no group, which is what "unassociated" means here.
    /// </summary>
    public async Task<ProductDTO[]> GetUnassociatedProductsAsync() => await GetFilteredItemsAsync(p => p.GroupId == null);
    public async Task<int> GetUnassociatedProductsNumberAsync() => (await GetUnassociatedProductsAsync()).Count();
    /// <summary>
    /// Where is lazy, so the license check runs each time the returned sequence is enumerated, not
    /// once at this call.
    /// </summary>
    public async Task<IEnumerable<ProductDTO>> GetAllLicensedProductsAsync(ELicensedFeature feature) => (await GetAllItemsAsync()).Where(p => _licensedFeatureManager.IsFeatureAuthorized(p.CurrentLicense.Level, feature));

    /// <summary>
    /// The stored "show unassociated" choice wins over any stored group; with no group stored, or a
    /// stored group that no longer exists, all products are returned.
    /// </summary>
    public async Task<ProductDTO[]> GetCurrentGroupedProductsAsync()
    {
        var showUnAssociatedProductsChosen = await _localStoreService.IsShowUnassociatedProductActivatedAsync();
        var currentChosenGroupId = await _localStoreService.GetCurrentGroupIdAsync();

        if (showUnAssociatedProductsChosen)
            return await GetUnassociatedProductsAsync();

        if (currentChosenGroupId != null)
        {
            // Looking the group up first checks that the stored id still matches a known group; a
            // deleted group falls through to the full list below.
            var currentChosenGroupIdDTO = (await _groupService.GetFilteredItemsAsync(g => g.Id == currentChosenGroupId)).FirstOrDefault();
            if (currentChosenGroupIdDTO != null)
            {
                // Example: chosen group 3 whose descendants are 5, 8 and 9 gives [3, 5, 8, 9], so
                // a product with GroupId 9 is included and one with GroupId 4 is not.
                List<int> groupIds = [currentChosenGroupIdDTO.Id];
                var recursiveChildOfGroup = await _groupService.GetRecursiveChildrenOfAsync(currentChosenGroupId.Value);
                groupIds.AddRange(recursiveChildOfGroup.Select(groupDTO => groupDTO.Id));
                // Products with a null GroupId are excluded before Contains, since GroupId.Value
                // would throw on them.
                return await GetFilteredItemsAsync(p => p.GroupId != null && groupIds.Contains(p.GroupId.Value));
            }
            return await GetAllItemsAsync();
        }
        else
        {
            return await GetAllItemsAsync();
        }
    }


    public async Task<IEnumerable<ProductDTO>> GetCurrentGroupedLicensedProductsAsync(ELicensedFeature feature) => (await GetCurrentGroupedProductsAsync()).Where(p => _licensedFeatureManager.IsFeatureAuthorized(p.CurrentLicense.Level, feature));

    public async Task<ProductStatusDTO[]> GetAllProductStatusesAPI()
    {
        // A missing body from the safe JSON call becomes an empty array, so callers never get
        // null.
        var responseContent = await _http.GetClientWithAuth().GetFromJsonSafeAsync<ProductStatusDTO[]>($"{GetApiUrl()}/Status");
        return responseContent ?? [];
    }
    public async Task<UpdateOperationResponseDTO> ValidateProductAPI(string uniqueID)
    {
        // The id is serialized as a JSON string body, not placed in the URL.
        var httpResponse = await _http.GetClientWithAuth().PutAsJsonAsync($"{GetApiUrl()}/Validate", uniqueID);
        if (httpResponse.IsSuccessStatusCode)
            return await httpResponse.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>();

        // On a non-success status the caller still gets a response tied to the same id, marked not
        // updated.
        return new UpdateOperationResponseDTO { ItemId = uniqueID, IsUpdated = false, ErrorMessage = "Cannot send request" };
    }

    public async Task<UpdateMultipleOperationResponseDTO?> ValidateMultipleProductsAPI(MultipleItemRequestDTO multipleItemRequestDTO)
    {
        // Null here means the request failed; the per-item outcomes exist only on success.
        var httpResponse = await _http.GetClientWithAuth().PutAsJsonAsync($"{GetApiUrl()}/Validate/Multiple", multipleItemRequestDTO);
        if (httpResponse.IsSuccessStatusCode)
            return await httpResponse.Content.ReadFromJsonAsync<UpdateMultipleOperationResponseDTO>();
        return null;
    }


    public async Task<MultipleActionResultDTO?> UpdateMultipleLedTrackingStatusesAPI(UpdateMultipleLedTrackingStatusesRequestDTO dto)
    {
        // Null on any non-success status; SendMultipleLedTrackingRequestsAPI relies on that null
        // to return null itself.
        var httpResponse = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/UpdateLedTrackingStatus/multiple", dto);
        if (httpResponse.IsSuccessStatusCode)
            return await httpResponse.Content.ReadFromJsonAsync<MultipleActionResultDTO>();
        return null;
    }
    public async Task<UpdateMultipleOperationResponseDTO?> ClearMultipleBigDataAPI(ClearMultipleBigDataRequestDTO dto)
    {
        // Like the other multiple-item calls, a failed request yields null rather than an error
        // response.
        var httpResponse = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/ClearBigData/multiple", dto);
        if (httpResponse.IsSuccessStatusCode)
            return await httpResponse.Content.ReadFromJsonAsync<UpdateMultipleOperationResponseDTO>();
        return null;
    }

    public async Task<GetWiFiScanDataResultDTO> GetWiFiScanDataAPI(GetWiFiScanDataRequestDTO wifiScanRequestDTO)
    {
        var httpResponse = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/GetCurrentWiFiScan", wifiScanRequestDTO);
        if (httpResponse.IsSuccessStatusCode)
            return await httpResponse.Content.ReadFromJsonAsync<GetWiFiScanDataResultDTO>();
        // On failure the request's ProductId is kept and Data is empty, so callers can still match
        // the result and iterate it safely.
        return new GetWiFiScanDataResultDTO() { ProductId = wifiScanRequestDTO.ProductId, State = ECommanState.Failed, ErrorMessage = "The WaveManager service is not reachable", Data = [] };
    }

    /// <summary>
    /// Wi-Fi scan of a product's first wireless interface, as the rows the scan charts draw. An
    /// unreachable server or a failed scan gives no rows.
    /// </summary>
    public async Task<WifiScanDTO[]> GetWifiScanDataAPI(string productId)
    {
        // Only the product id is set in the request; the other request fields keep their defaults.
        GetWiFiScanDataResultDTO result = await GetWiFiScanDataAPI(new GetWiFiScanDataRequestDTO() { ProductId = productId });
        // A null result or null Data gives an empty array; Index is the row's position in the
        // server's list, and frequency turns from GHz to whole MHz, e.g. 2.412 becomes 2412 and
        // 5.18 becomes 5180.
        return (result?.Data ?? []).Select((item, index) => new WifiScanDTO()
        {
            Index = index,
            Ssid = item.Ssid,
            BSsid = item.BSsid,
            Channel = item.Channel,
            Frequency = (int)Math.Round(item.Frequency_GHz * 1000),
            HtWidth = item.ChannelWidth,
            Mode = item.Role.GetDescription(),
            PhysicalLabel = item.WirelessInterfaceName,
            Security = item.SecurityMode.GetDescription(),
            Signal = item.Signal_dBm
        }).ToArray();
    }

    /// <summary>
    /// LED tracking of several products in one request; each product's result comes back as an
    /// update response (done or not, with the product's error). Null when the server gives no answer.
    /// </summary>
    public async Task<UpdateMultipleOperationResponseDTO?> SendMultipleLedTrackingRequestsAPI(Shared.DTO.Tools.LedTrackingRequestDTO ledTrackingRequestDTO)
    {
        // The request's Duration is passed as Duration_M and its product ids become the item ids.
        MultipleActionResultDTO? result = await UpdateMultipleLedTrackingStatusesAPI(new UpdateMultipleLedTrackingStatusesRequestDTO()
        {
            ItemIds = ledTrackingRequestDTO.ProductIds,
            IsActive = ledTrackingRequestDTO.IsActive,
            Duration_M = ledTrackingRequestDTO.Duration
        });
        // No response from the server is reported as null, not as a list of failures.
        if (result is null)
            return null;
        // Each action result becomes a success response, or an error response carrying that
        // product's message, in the server's order.
        return new UpdateMultipleOperationResponseDTO()
        {
            UpdateOperationResponses = result.ActionResults.Select(actionResult => actionResult.IsDone
                ? UpdateOperationResponseDTO.GetSuccessResponse(actionResult.ProductId)
                : UpdateOperationResponseDTO.GetErrorResponse(actionResult.ProductId, actionResult.ErrorMessage)).ToArray()
        };
    }

    /// <summary>
    /// Remote discovery of the products answering in an address range. The result is kept, so the
    /// products chosen from it can be saved afterwards.
    /// </summary>
    public async Task<DiscoveredProductDTO[]> GetRemoteProductsAPI(RemoteDiscoveryVM remoteDiscoveryVM)
    {
        // The view model is converted by an explicit cast, and only its beginning and ending
        // addresses are sent on.
        Shared.DTO.Tools.RemoteDiscoveryRequestDTO remoteDiscoveryRequestDTO = (Shared.DTO.Tools.RemoteDiscoveryRequestDTO)remoteDiscoveryVM;
        // Discovery goes to the discovery endpoint, not under api/product, with the mode fixed to
        // Remote.
        var response = await _http.GetClientWithAuth().PostAsJsonAsync(DiscoveryService.API_URL, new DiscoveryRequestDTO()
        {
            DiscoveryMode = EDiscoveryMode.Remote,
            StartIPAddress = remoteDiscoveryRequestDTO.BeginningIP,
            EndIPAddress = remoteDiscoveryRequestDTO.EndingIP
        });
        // A failed request or an empty body replaces the previous result with an empty array, so a
        // later save cannot pick up products from an older discovery.
        _remoteProducts = response.IsSuccessStatusCode ? (await response.Content.ReadFromJsonAsync<DiscoveredProductDTO[]>()) ?? [] : [];
        return _remoteProducts;
    }

    /// <summary>
    /// Associates the products of the last remote discovery whose ids are given. A product counts
    /// as saved when the server associated it. Null when the server gives no answer.
    /// </summary>
    public async Task<CreateMultipleOperationResponseDTO?> SaveRemoteProductsAPI(MultipleItemRequestDTO multipleItemRequestDTO)
    {
        // Only products kept from the last discovery are sent; ids not in that result are left
        // out, so with no prior discovery the list sent is empty.
        List<DiscoveredProductDTO> remoteProducts = _remoteProducts.Where(p => multipleItemRequestDTO.ItemIds.Contains(p.Id)).ToList();
        // The chosen discovered products go through the same association endpoint that
        // AssociateDiscoveredProductsAPI uses.
        MultipleProductAssociationResponseDTO? result = await AssociateDiscoveredProductsAPI(remoteProducts);
        if (result is null)
            return null;
        return new CreateMultipleOperationResponseDTO()
        {
            CreateOperationResponses = result.Responses.Select(response => response.AssociationStatus == EProductAssociationStatus.Associated
                ? CreateOperationResponseDTO.GetSuccessResponse(response.ProductId, response.ProductId)
                : CreateOperationResponseDTO.GetErrorResponse(response.ProductId, response.ErrorMessage)).ToArray()
        };
    }

    public async Task<TestActionResultDTO> RunPingTestAPI(RunPingTestRequestDTO request)
    {
        var httpResponse = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/network-tests/ping", request);
        if (httpResponse.IsSuccessStatusCode)
            return await httpResponse.Content.ReadFromJsonAsync<TestActionResultDTO>();
        // A failed request becomes a Failed state with a fixed message instead of an exception or
        // null.
        return new TestActionResultDTO() { State = ECommanState.Failed, ErrorMessage = "The WaveManager service is not reachable" };
    }

    public async Task<TestActionResultDTO> RunBandwidthTestAPI(RunBandwidthTestRequestDTO request)
    {
        var httpResponse = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/network-tests/bandwidth", request);
        if (httpResponse.IsSuccessStatusCode)
            return await httpResponse.Content.ReadFromJsonAsync<TestActionResultDTO>();
        // Same fallback as the ping test, so callers handle both tests alike.
        return new TestActionResultDTO() { State = ECommanState.Failed, ErrorMessage = "The WaveManager service is not reachable" };
    }

    public async Task<MultipleActionResultDTO?> RebootMultipleProductsAPI(MultipleItemRequestDTO multipleItemRequestDTO)
    {
        // Null signals that the request itself failed; per-product outcomes exist only on success.
        var httpResponse = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/reboot/multiple", multipleItemRequestDTO);
        if (httpResponse.IsSuccessStatusCode)
            return await httpResponse.Content.ReadFromJsonAsync<MultipleActionResultDTO>();
        return null;
    }

    public async Task<PingDTO[]> GetMultipleProductPingStatusAPI(MultipleItemRequestDTO multipleItemRequestDTO)
    {
        // The item ids travel in the query string built by RequestUrl, not in a body.
        var responseContent = await _http.GetClientWithAuth().GetFromJsonSafeAsync<PingDTO[]>($"{GetApiUrl()}/Ping/Multiple?{multipleItemRequestDTO.RequestUrl}");
        // A missing or unreadable answer gives an empty array.
        return responseContent ?? [];
    }

    public async Task<DeleteOperationResponseDTO?> RemoveProductAPI(string productId)
    {
        // The id is placed directly in the path, and a non-success status returns null.
        var httpResponse = await _http.GetClientWithAuth().DeleteAsync($"{GetApiUrl()}/{productId}");
        if (httpResponse.IsSuccessStatusCode)
            return await httpResponse.Content.ReadFromJsonAsync<DeleteOperationResponseDTO>();
        return null;
    }

    public async Task<MultipleProductAssociationResponseDTO?> AssociateMultipleProductsAPI(MultipleProductAssociationRequestDTO request)
    {
        // Same null-on-failure rule as the other association call.
        var httpResponse = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/associate/multiple", request);
        if (httpResponse.IsSuccessStatusCode)
            return await httpResponse.Content.ReadFromJsonAsync<MultipleProductAssociationResponseDTO>();
        return null;
    }

    public async Task<MultipleProductAssociationResponseDTO?> AssociateDiscoveredProductsAPI(List<DiscoveredProductDTO> discoveredProducts)
    {
        var httpResponse = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/associate/discovered", discoveredProducts);
        if (httpResponse.IsSuccessStatusCode)
            return await httpResponse.Content.ReadFromJsonAsync<MultipleProductAssociationResponseDTO>();
        return null;
    }

    public async Task<bool> AddProductPosition(string id, GnssStatusDTO gnssStatusDTO)
    {
        var httpResponse = await _http.GetClientWithAuth().PutAsJsonAsync($"{GetApiUrl()}/UpdatePosition/{id}", gnssStatusDTO);
        // The && stops the body from being read when the status is not success; the result is true
        // only when the server succeeds and also answers true.
        return httpResponse.IsSuccessStatusCode && await httpResponse.Content.ReadFromJsonAsync<bool>();
    }

    public async Task<UpdateMultipleOperationResponseDTO?> ActivateMultipleProductLicensesAPI(ActivateMultipleProductLicensesRequestDTO request)
    {
        // Null on failure; on success the server gives one update response per product.
        var httpResponse = await _http.GetClientWithAuth().PutAsJsonAsync($"{GetApiUrl()}/license/activate/multiple", request);
        if (httpResponse.IsSuccessStatusCode)
            return await httpResponse.Content.ReadFromJsonAsync<UpdateMultipleOperationResponseDTO>();
        return null;
    }
    public async Task<UpdateMultipleOperationResponseDTO?> DeactivateMultipleProductLicensesAPI(MultipleItemRequestDTO request)
    {
        var httpResponse = await _http.GetClientWithAuth().PutAsJsonAsync($"{GetApiUrl()}/license/deactivate/multiple", request);
        if (httpResponse.IsSuccessStatusCode)
            return await httpResponse.Content.ReadFromJsonAsync<UpdateMultipleOperationResponseDTO>();
        return null;
    }

    #endregion

    #region Handlers
    /// <summary>
    /// A group change can move products between groups, so the cache is reset and refreshed; the
    /// signal is published only after the refresh completes, so listeners read the new list.
    /// </summary>
    public async void Handle(GroupUpdatedWebAssemblySignal obj)
    {
        ResetCache();
        await RefreshCacheAsync();
        _signalManager.PublishWebAssemblySignal(new GroupProductAssociationUpdatedWebAssemblySignal());
    }

    public async void Handle(ProductStatusUpdatedServerSignal obj)
    {
        foreach (var ps in obj.Statuses)
        {
            // Each status is matched to a cached product by id; a status for a product not in the
            // cache is ignored.
            var product = (await GetFilteredItemsAsync(p => p.Id == ps.ProductId)).FirstOrDefault();
            // Only a strictly newer status is applied, so a repeated or out-of-order signal with
            // an equal or older timestamp changes nothing.
            if (product is not null && product.CurrentStatus.LastUpdateDateTime_Utc < ps.Status.LastUpdateDateTime_Utc)
            {
                // The new status object replaces the old one whole, which drops any deployment
                // flags set earlier, so the deployment rule is applied again right after.
                product.CurrentStatus = ps.Status;
                if (product.DeploymentState.HasValue && product.DeploymentState.Value != EDeploymentState.Deployed)
                {
                    product.CurrentStatus.WarningStates |= EProductWarningState.DeploymentRequested;
                    product.CurrentStatus.ConfigurationStates = EProductConfigurationState.NotConfigured;
                }
            }
        }
        // Published once after the loop, even when no status was applied.
        _signalManager.PublishWebAssemblySignal(new ProductStatusUpdatedWebAssemblySignal());
    }
    public async void Handle(ProductLicenseUpdatedServerSignal obj)
    {
        // The license is replaced without any timestamp check, and nothing is published when the
        // product is not cached.
        var product = (await GetFilteredItemsAsync(p => p.Id == obj.ProductId)).FirstOrDefault();
        if (product is not null)
        {
            product.CurrentLicense = obj.License;
            _signalManager.PublishWebAssemblySignal(new ProductUpdatedWebAssemblySignal());
        }
    }
    #endregion
}
