/*
 * Shows the current group's products either as a paged table or as markers on a JavaScript map,
 * and runs bulk actions on the products the user has ticked. RefreshProductsAsync is the one path
 * that reloads data: it fetches the products, wraps each in a ProductVM built with the client
 * settings, narrows them by the active filter tags, carries each product's selection over by
 * UniqueId and, in map mode, pushes markers to the map. Most bulk actions first pass through
 * GetLicensiedSelectedProductsAsync, which keeps only products licensed for the action's feature,
 * and then open a modal with those products. Product, group and setting signals trigger a refresh.
 * A DotNetObjectReference registered at start-up lets the map's JavaScript call the JSInvokable
 * methods, and the map must be created by InitiateProductMarkers before any refresh will push
 * markers to it.
 */
using System.Net;
using System.Text;
using System.Web;
using Allanor.WaveManager.Client.Components.ActionComponents;
using Allanor.WaveManager.Client.Components.DashboardViewComponents;
using Allanor.WaveManager.Client.Components.FilterComponents;
using Allanor.WaveManager.Client.Components.FilterComponents.FilterEventArgs;
using Allanor.WaveManager.Client.Components.ProductAssociationComponents;
using Allanor.WaveManager.Client.Components.ProductViewComponents;
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Client.Components.UpdateComponents;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.SharedComponents.PageEventArgs;
using Allanor.WaveManager.Client.Components.MapComponents;
using Allanor.WaveManager.Client.Components.LicenseComponents;
using Allanor.WaveManager.Client.Handlers;
using Allanor.WaveManager.Client.Helpers;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.DTO.Actions;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Allanor.WaveManager.Shared.DTO.MapView;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using System.Threading.Tasks;


namespace Allanor.WaveManager.Client.Pages;

[Route(PAGE_URL)]
[Authorize]
public partial class ProductViewPage: WMComponentBase, 
    IListener<ProductUpdatedWebAssemblySignal>, 
    IListener<ProductStatusUpdatedWebAssemblySignal>,
    IListener<GroupProductAssociationUpdatedWebAssemblySignal>,
    IListener<CurrentGroupChangedWebAssemblySignal>,
    IListener<ClientSettingUpdatedWebAssemblySignal>,
    IListener<CloseProductDetailRequestedWebAssemblySignal>

{
    /// <summary>
    /// Route template used by the Route attribute, so this page is served at the site root.
    /// </summary>
    public const string PAGE_URL = "/";

    /// <summary>
    /// Upper limit on how many products the charts page can be opened for at once. With 4 licensed
    /// products selected, OnDisplaySelectedProductChartsRequested shows a warning and does not
    /// navigate.
    /// </summary>
    public const int MAX_CHART_PRODUCT_NUMBER = 3;
    
    #region ComponentParameters

    #endregion

    #region View Fields

    /// <summary>
    /// Filtered product list currently shown. It stays null until the first refresh, and each
    /// refresh replaces it with a new list. The old list is read once more during that refresh so
    /// selections can be copied across.
    /// </summary>
    private List<ProductVM>? _productVMs;
    /// <summary>
    /// Product whose detail panel is open. Both OnProductDetailRequested overloads toggle it, and
    /// the close signal clears it.
    /// </summary>
    private ProductVM? _selectedProductVM;
    /// <summary>
    /// Tags from the last filter change. RefreshProductsAsync applies every tag in turn, so a
    /// product must satisfy all of them to remain.
    /// </summary>
    private IEnumerable<FilterTag>? _currentFilterTags;
    /// <summary>
    /// Current page of the table. It is reset to 0 whenever the filter, page size or current group
    /// changes.
    /// </summary>
    private int _currentPage;
    /// <summary>
    /// Count of products left after filtering, not the number of products on the server.
    /// </summary>
    private int _totalSize;
    /// <summary>
    /// Select-all toggle. While it is true, every product is also marked selected after each
    /// refresh, including products that arrive later.
    /// </summary>
    private bool _isAllSelected;
    /// <summary>
    /// Set once CreateMap has run. Until then RefreshProductsAsync does not push markers even in
    /// map mode.
    /// </summary>
    private bool _isMapInitialized;
    /// <summary>
    /// True shows the table and false shows the map. It is read from the local store at start-up
    /// and saved on every toggle.
    /// </summary>
    private bool _isLineMode = true;
    /// <summary>
    /// Records that the first-run add-products prompt has been shown. It is persisted so the prompt
    /// appears only once per browser store.
    /// </summary>
    private bool _isAddProductDisplayed;
    /// <summary>
    /// False only while the JavaScript connectivity check in OnViewModeChanged is pending.
    /// </summary>
    private bool _isInternetConnectionChecked = true;

    #endregion

    #region Injected Services

    /// <summary>
    /// Texts are looked up with the English sentence as the key; some keys are built by
    /// interpolation, so the key contains the inserted values.
    /// </summary>
    [Inject]
    private IStringLocalizer<ProductViewPage> _localize { get; set; } = null!;

    [Inject]
    private LocalStoreService _localStoreService { get; set; } = null!;

    [Inject]
    private IModalService _modalService { get; set; } = null!;

    [Inject]
    private IToastService _toastService { get; set; } = null!;

    [Inject]
    private NavigationManager _navigationManager { get; set; } = null!;

    /// <summary>
    /// Publishes the open and close product-detail signals that the detail view reacts to.
    /// </summary>
    [Inject]
    private SignalManager _signalManager { get; set; } = null!;

    [Inject]
    private ProductService _productService { get; set; } = null!;

    [Inject]
    private ClientSettingService _clientSettingService { get; set; } = null!;

    /// <summary>
    /// Used to call the map and connectivity functions defined on the JavaScript side.
    /// </summary>
    [Inject]
    private IJSRuntime _jsRuntime { get; set; } = null!;

    [Inject]
    private MapViewService _mapViewService { get; set; } = null!;

    [Inject]
    private ILicensedFeatureManager _licensedFeatureManager { get; set; } = null!;

    /// <summary>
    /// Resolved through dependency injection and used only for GetAssociationComponentType, so the
    /// registration decides which component the association modal shows.
    /// </summary>
    [Inject]
    private BaseProductAssociationComponent _productAssociationComponent { get; set; } = null!;

    /// <summary>
    /// Also resolved through injection. It supplies the component type for both the license
    /// activation modal and the license deactivation modal.
    /// </summary>
    [Inject]
    private BaseProductLicenseUpdateComponent _productLicenseUpdateComponent { get; set; } = null!;

    /// <summary>
    /// Checks the "IsEditor" policy before the first-run add-products prompt is shown.
    /// </summary>
    [Inject]
    private SessionHandler _sessionHandler { get; set; } = null!;

    #endregion

    #region Override Methods

    /// <summary>
    /// Registers the JavaScript callbacks, restores the saved page size and view mode, loads
    /// products, may show the first-run prompt and finally builds the map when map mode is active.
    /// Each step is awaited, so the prompt must close before the map is created.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // A single reference is handed to both JavaScript initialisers, so map callbacks and
        // connection callbacks reach this same page instance.
        var dotNetObjectReference = DotNetObjectReference.Create(this);
        await _jsRuntime.InvokeVoidAsync("InitMapDotNetReference", dotNetObjectReference);
        await _jsRuntime.InvokeVoidAsync("InitConnectionDotNetReference", dotNetObjectReference);

        // Nullable Value throws InvalidOperationException if the store returns no page size.
        _pageSize = (await _localStoreService.GetLinePerPageAsync())!.Value;
        _isLineMode = await _localStoreService.GetLineModeAsync();
        _isAllSelected = false;
        // Asks for an explicit re-render only in map mode. Markers are not pushed here, because
        // _isMapInitialized is still false.
        await RefreshProductsAsync(_isLineMode == false);
        _isAddProductDisplayed = await _localStoreService.IsAddProductWindowDisplayedAsync();

        if (_productVMs is not null)
        {
            // The prompt appears only if it has never been shown and the server reports zero
            // products in total, not just zero products in the current group or filter.
            if (_isAddProductDisplayed == false && (await _productService.GetAllProductsNumberAsync()) == 0)
            {
                // Users who do not satisfy the policy get no prompt, and the flag stays unset, so
                // the check runs again on the next visit.
                if (await _sessionHandler.IsUserPolicyValidAsync("IsEditor"))
                {
                    // The flag is saved before the modal opens, so the prompt will not come back
                    // however the modal is closed.
                    _isAddProductDisplayed = true;
                    await _localStoreService.SetIsAddProductWindowDisplayedAsync(true);

                    // Awaiting Result keeps initialisation paused until the association modal
                    // closes.
                    ModalResult resultModal = await _modalService
                    .Show(
                        _productAssociationComponent.GetAssociationComponentType(),
                        _localize["Add products"]
                    ).Result;
                }
            }
        }

        // we initiate the product markers after we are sure the productVMs are updated
        if (!_isLineMode)
        {
            // Creates the map on the JavaScript side and then sends the markers for the list
            // loaded above.
            await InitiateProductMarkers();
        }

    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Reloads the product list and rebuilds the view models. The filter, selection and map steps
    /// all run on every call. Signal handlers and filter changes use the default true, so the page
    /// re-renders afterwards.
    /// </summary>
    private async Task RefreshProductsAsync(bool mustUpdateRender = true)
    {
        // Every ProductVM is built with these client settings, so a settings change needs a full
        // refresh to show its effect.
        ClientSettingDTO? currentClientSettingDTO = await _clientSettingService.GetCurrentItemAsync();
        
        var newProductVMs = (await _productService.GetCurrentGroupedProductsAsync())
                .Select(d => new ProductVM(d, currentClientSettingDTO)).ToList(); 

        if (_currentFilterTags is not null)
        {
            // Tags narrow the list one after another. For example, with 10 products, 6 passing tag
            // A and 2 of those also passing tag B, the result is 2 products.
            foreach (var tg in _currentFilterTags)
            {
                newProductVMs = newProductVMs.Where(p => tg.WhereRequest<ProductVM>(p)).ToList()!;
            }
        }


        // On the very first load there is no previous list, so the view models keep the selection
        // their constructor gives them.
        if (_productVMs is not null)
        {
            foreach (var newProductVM in newProductVMs)
            {
                // Matches by UniqueId. A product that is new, or was not selected before, becomes
                // selected only while select-all is on.
                var isSelected = _productVMs.FirstOrDefault(p => p.UniqueId == newProductVM.UniqueId)?.IsSelected ?? false;
                newProductVM.IsSelected = isSelected || _isAllSelected;
            }
        }

        _productVMs = newProductVMs.ToList();
        // The total used for paging is the filtered count.
        _totalSize = _productVMs!.Count();

        // Markers are pushed only in map mode and only once the map exists. In table mode the map
        // is left as it is.
        if (_isLineMode == false && _isMapInitialized)
        {
            await RefreshProductMarkers();

        }

        if (mustUpdateRender)
        {
            StateHasChanged();
        }
    }

    /// <summary>
    /// CreateMap must run before markers are sent. The flag is set in between so later refreshes
    /// also update the markers.
    /// </summary>
    private async Task InitiateProductMarkers()
    {
        await _jsRuntime.InvokeVoidAsync("CreateMap");
        _isMapInitialized = true;
        await RefreshProductMarkers();
    }

    /// <summary>
    /// Makes no JavaScript call when the list is null or empty.
    /// </summary>
    private async Task RefreshProductMarkers()
    {
        if (_productVMs?.Any() == true)
        {
            // Builds the marker icon HTML and the popup HTML in C# for every product, so
            // JavaScript receives finished markup.
            var productVMsWithIcon = _productVMs.Select(p => new MapProductVM() { Product = p, IconContent = GetMarkerIconContent(p), HtmlContent = GetMarkerContent(p) }).ToList();
            // Drops products with no GNSS status or a null latitude. It also drops products where
            // latitude and longitude are both "N/A". A product with latitude "N/A" and longitude
            // "2.3" still passes this check.
            await _jsRuntime.InvokeVoidAsync("RefreshProductMarkers", productVMsWithIcon.Where(product => product.Product.GnssStatus?.Latitude != null && (!product.Product.GnssStatus.Longitude.Equals("N/A") || !product.Product.GnssStatus.Latitude.Equals("N/A"))));
        }
    }

    /// <summary>
    /// Flips select-all and applies the new value to every product in the current list, not just
    /// the visible page.
    /// </summary>
    private void onSelectAllClicked()
    {
        _isAllSelected = !_isAllSelected;
        _productVMs!.ForEach(product => product.IsSelected = _isAllSelected);
        StateHasChanged();
    }

    /// <summary>
    /// Three columns use helper comparers and their results are cast back to ProductVM. Every other
    /// column is sorted by reading the property of that name through reflection. A name with no
    /// matching public property throws NullReferenceException when the sorted sequence is
    /// enumerated.
    /// </summary>
    public IEnumerable<ProductVM> GetSortedProducts(string columnName, bool isSortedAscending, IEnumerable<ProductVM> productVMs)
    {
        switch (columnName)
        {
            case "IPAddress":
                return SortingGridHelper.SortByIp(isSortedAscending, productVMs).Select(s => (ProductVM)s);
            case "Version":
                return SortingGridHelper.SortByVersion(isSortedAscending, productVMs).Select(s => (ProductVM)s);
            case "FirmwareId":
                return SortingGridHelper.SortByFirmware(isSortedAscending, productVMs).Select(s => (ProductVM)s);
        }

        if (isSortedAscending)
        {
            // Values are compared as objects, so the property type must implement IComparable for
            // OrderBy to work.
            productVMs = productVMs!.OrderBy(x => x.GetType().GetProperty(columnName)!.GetValue(x, null));
        }
        else
        {
            productVMs = productVMs!.OrderByDescending(x => x.GetType().GetProperty(columnName)!.GetValue(x, null));
        }

        return productVMs;
    }

    /// <summary>
    /// The query is lazy, so each enumeration sees the IsSelected values at that moment. It returns
    /// an empty sequence before the first load.
    /// </summary>
    private IEnumerable<ProductVM> GetSelectedProductVMs()
    {
        if (_productVMs is not null)
        {
            return _productVMs.Where(pVM => pVM.IsSelected);
        }

        return [];
    }

    /// <summary>
    /// A filter change returns to the first page, because the old page index may lie beyond the
    /// new, shorter list.
    /// </summary>
    private async void OnFilterChanged(FilterChangedEventArgs args)
    {
        _currentFilterTags = args.CurrentFilterTags;
        _currentPage = 0;
        await RefreshProductsAsync();
    }

    /// <summary>
    /// Switching to map mode first asks JavaScript whether the internet is reachable. The map is
    /// built only if it is; otherwise the page stays in table mode.
    /// </summary>
    private async void OnViewModeChanged()
    {
        _isLineMode = !_isLineMode;
        if (!_isLineMode)
        {
            // Cleared while the check runs so the markup can react to the pending state.
            _isInternetConnectionChecked = false;
            bool hasInternet = await _jsRuntime.InvokeAsync<bool>("CheckInternetConnection");
            _isInternetConnectionChecked = true;
            if (hasInternet)
            {
                await InitiateProductMarkers();
            }
            else
            {
                // The warning text is not localised. Flipping the flag back leaves the page in
                // table mode, and that is the value saved below.
                _toastService.ShowWarning("Unable to load the map. Please check your internet connection.");
                _isLineMode = !_isLineMode;
            }
        }
        // Saves the final mode, after a failed connectivity check has been undone.
        await _localStoreService.SetLineModeAsync(_isLineMode);
        StateHasChanged();
    }

    /// <summary>
    /// Extending the panel also clears the reduced state, so the two are never both set after
    /// extending.
    /// </summary>
    protected override async void OnExtandModeChanged()
    {
        _isExtanded = !_isExtanded;
        
        if (_isExtanded)
        {
            _isReduced = false;
        }
        StateHasChanged();  // we have to change the css of the parent div (row) to flex (row no larger than the content)
        if (!_isLineMode)
        {
            await Task.Delay(250); // We have to wait that the parent html elemnt full screen CSS is applied before requesting the map refresh
            await _jsRuntime.InvokeVoidAsync("RefreshMapSize");
        }
    }

    /// <summary>
    /// Changing page only re-renders, because the full filtered list is already in memory.
    /// </summary>
    private void OnPageChanged(PageNumberChangeEventArgs args)
    {
        _currentPage = args.CurrentPage;
        StateHasChanged();
    }

    /// <summary>
    /// The page resets to 0 because the old index may not exist under the new size. For example,
    /// page 5 at 10 lines has no counterpart at 100 lines. The new size is saved for the next
    /// visit.
    /// </summary>
    private async void OnPageSizeChanged(PageSizeChangeEventArgs args)
    {
        _currentPage = 0;
        _pageSize = args.PageSize;
        await _localStoreService.SetLinePerPageAsync(_pageSize);
        StateHasChanged();
    }

    /// <summary>
    /// Toggles the detail panel for a table row. With nothing open it opens this product, clicking
    /// the open product again closes it, and clicking another product switches to it. Signal
    /// exceptions are written to the console.
    /// </summary>
    public void OnProductDetailRequested(ProductVM productVM)
    {
        try
        {
            if (_selectedProductVM == null)
            {
                _selectedProductVM = productVM;
                _signalManager.PublishWebAssemblySignal(
                    new ProductDetailRequestedWebAssemblySignal(productVM)
                );
            }
            else if (_selectedProductVM.UniqueId == productVM.UniqueId)
            {
                _selectedProductVM = null;
                _signalManager.PublishWebAssemblySignal(
                    new CloseProductDetailRequestedWebAssemblySignal()
                );
            }
            else
            {
                _selectedProductVM = productVM;
                _signalManager.PublishWebAssemblySignal(
                    new ProductDetailRequestedWebAssemblySignal(productVM)
                );
            }
            
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Returns the selected products licensed for the given feature. If none qualify, it shows a
    /// warning and returns empty. If all selected products qualify, it returns them without asking.
    /// If only some qualify, it asks for confirmation. For example, with 5 selected and 3 licensed,
    /// OK returns those 3 and cancel returns empty.
    /// </summary>
    private async Task<IEnumerable<ProductVM>> GetLicensiedSelectedProductsAsync(ELicensedFeature feature)
    {
        var selectedProductVMs = GetSelectedProductVMs();
        // Lazy query that is counted and enumerated several times, so the license check runs on
        // each pass.
        var selectedLicensiedProductVMs = selectedProductVMs.Where(p => _licensedFeatureManager.IsFeatureAuthorized(p.LicenseLevel, feature));

        if (!selectedLicensiedProductVMs.Any())
        {
            // Also reached when nothing is selected at all, since an empty selection yields no
            // licensed products.
            _toastService.ShowWarning(_localize[$"Please select at least one licensed ({_licensedFeatureManager.GetMinimumFeatureLicenseLevel(feature).GetDescription()}) product to perform this action"]);

            return [];
        }
        else if (selectedLicensiedProductVMs.Count() < selectedProductVMs.Count())
        {
            ModalParameters parameters = new();
            parameters.Add("Text", _localize[$"Some of the selected products are not licensed for the required level ({_licensedFeatureManager.GetMinimumFeatureLicenseLevel(feature).GetDescription()})." +
                                                        $" This action will only apply to the selected products that meet the licensing requirements." +
                                                        $" Do you want to proceed?"].Value);
            var resultModal = await _modalService
                                .Show<ConfirmationComponent>(_localize["Product licenses"], parameters).Result;

            if (resultModal is not null && !resultModal.Cancelled)
            {
                // The confirmation component signals approval with the string "OKResult" in its
                // data. Any other data counts as refusal.
                if (resultModal.Data?.ToString() == "OKResult")
                {
                    return selectedLicensiedProductVMs;
                }
            }

            return [];
        }

        return selectedLicensiedProductVMs;
    }

    /// <summary>
    /// Opens the firmware update modal for the licensed selection. As in the other update actions,
    /// the view models are cast to ProductDTO and passed as the "Products" parameter.
    /// </summary>
    private async void OnUpdateSelectedProductFirmwaresRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_FIRMWARE_UPDATE);
        if (selectedLicensiedProductVMs.Any())
        {
            ModalParameters parameters = new();

            parameters.Add("Products", selectedLicensiedProductVMs.Select(pVM => (ProductDTO)pVM).ToArray());

            ModalResult resultModal = await _modalService
                .Show<FirmwareUpdateComponent>(
                    _localize["Update firmware for the selected products"],
                    parameters
                ).Result;
        }
    }

    /// <summary>
    /// System settings update, gated by HANDLE_SYSTEM_UPDATE.
    /// </summary>
    private async void OnUpdateSelectedProductSystemSettingsRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_SYSTEM_UPDATE);
        if (selectedLicensiedProductVMs.Any())
        {
            ModalParameters parameters = new();

            parameters.Add("Products", (selectedLicensiedProductVMs.Select(pVM => (ProductDTO)pVM)).ToArray());

            ModalResult resultModal = await _modalService
                .Show<SystemUpdateComponent>(
                    _localize["Update system settings for the selected products"],
                    parameters
                ).Result;
        }
    }

    /// <summary>
    /// Network interface update, gated by HANDLE_NETWORK_INTERFACE_UPDATE.
    /// </summary>
    private async void OnUpdateSelectedProductNetworkInterfaceSettingsRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_NETWORK_INTERFACE_UPDATE);
        if (selectedLicensiedProductVMs.Any())
        {
            ModalParameters parameters = new();

            parameters.Add("Products", selectedLicensiedProductVMs.Select(pVM => (ProductDTO)pVM).ToArray());

            ModalResult resultModal = await _modalService
                .Show<NetworkInterfaceUpdateComponent>(
                    _localize["Update network interface settings for the selected products"],
                    parameters
                ).Result;
        }
    }

    /// <summary>
    /// Wireless interface update, gated by HANDLE_WIRELESS_INTERFACE_UPDATE.
    /// </summary>
    private async void OnUpdateSelectedProductWirelessInterfaceSettingsRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_WIRELESS_INTERFACE_UPDATE);
        if (selectedLicensiedProductVMs.Any())
        {
            ModalParameters parameters = new();

            parameters.Add("Products", (selectedLicensiedProductVMs.Select(pVM => (ProductDTO)pVM)).ToArray());

            ModalResult resultModal = await _modalService
                .Show<WirelessInterfaceUpdateComponent>(
                    _localize["Update wireless interface settings for the selected products"],
                    parameters
                ).Result;
        }
    }

    /// <summary>
    /// Wireless element update, gated by HANDLE_WIRELESS_ELEMENT_UPDATE.
    /// </summary>
    private async void OnUpdateSelectedProductWirelessElementSettingsRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_WIRELESS_ELEMENT_UPDATE);
        if (selectedLicensiedProductVMs.Any())
        {
            ModalParameters parameters = new();

            parameters.Add("Products", selectedLicensiedProductVMs.Select(pVM => (ProductDTO)pVM).ToArray());

            ModalResult resultModal = await _modalService
                .Show<WirelessElementUpdateComponent>(
                    _localize["Update wireless element settings for the selected products"],
                    parameters
                ).Result;
        }
    }

    /// <summary>
    /// Web server access update, gated by HANDLE_WEB_SERVER_UPDATE.
    /// </summary>
    private async void OnUpdateSelectedProductWebServerAccessSettingsRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_WEB_SERVER_UPDATE);
        if (selectedLicensiedProductVMs.Any())
        {
            ModalParameters parameters = new();

            parameters.Add("Products", selectedLicensiedProductVMs.Select(pVM => (ProductDTO)pVM).ToArray());

            ModalResult resultModal = await _modalService
                .Show<WebServerUpdateComponent>(
                    _localize["Update web server access settings for the selected products"],
                    parameters
                ).Result;
        }
    }

    /// <summary>
    /// Roaming collection settings use the same feature check as the syslog and clear-storage
    /// actions: HANDLE_HIGH_VOLUME_DATA_COLLECTION_SETTINGS_UPDATE.
    /// </summary>
    private async void OnUpdateSelectedProductRoamingCollectionSettingsRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_HIGH_VOLUME_DATA_COLLECTION_SETTINGS_UPDATE);
        if (selectedLicensiedProductVMs.Any())
        {
            ModalParameters parameters = new();

            parameters.Add("Products", selectedLicensiedProductVMs.Select(pVM => (ProductDTO)pVM).ToArray());

            ModalResult resultModal = await _modalService
                .Show<RoamingCollectionUpdateComponent>(
                    _localize["Update roaming data collection settings"],
                    parameters
                ).Result;
        }
    }

    /// <summary>
    /// Syslog collection settings, gated by the same high-volume data collection feature as the
    /// roaming action.
    /// </summary>
    private async void OnUpdateSelectedProductSyslogCollectionSettingsRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_HIGH_VOLUME_DATA_COLLECTION_SETTINGS_UPDATE);
        if (selectedLicensiedProductVMs.Any())
        {
            ModalParameters parameters = new();

            parameters.Add("Products", selectedLicensiedProductVMs.Select(pVM => (ProductDTO)pVM).ToArray());

            ModalResult resultModal = await _modalService
                .Show<SyslogCollectionUpdateComponent>(
                    _localize["Update syslog collection settings"],
                    parameters
                ).Result;
        }
    }

    /// <summary>
    /// Telemetry settings modal, gated by HANDLE_STATUS_SETTING_UPDATE.
    /// </summary>
    private async void OnUpdateSelectedProductStatusSettingsRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_STATUS_SETTING_UPDATE);
        if (selectedLicensiedProductVMs.Any())
        {
            ModalParameters parameters = new();

            parameters.Add("Products", selectedLicensiedProductVMs.Select(pVM => (ProductDTO)pVM).ToArray());

            ModalResult resultModal = await _modalService
                .Show<StatusSettingUpdateComponent>(
                    _localize["Update telemetry settings for the selected products"],
                    parameters
                ).Result;
        }
    }

    /// <summary>
    /// Reference configuration modal, gated by HANDLE_REFERENCE_CONFIGURATION_UPDATE.
    /// </summary>
    private async void OnApplySelectedProductReferenceConfigurationsRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_REFERENCE_CONFIGURATION_UPDATE);
        if (selectedLicensiedProductVMs.Any())
        {
            ModalParameters parameters = new();

            parameters.Add("Products", selectedLicensiedProductVMs.Select(pVM => (ProductDTO)pVM).ToArray());

            ModalResult resultModal = await _modalService
                .Show<ReferenceConfigurationUpdateComponent>(
                        _localize["Apply reference configuration"],
                        parameters
                ).Result;
        }
    }

    /// <summary>
    /// Factory reset modal, gated by HANDLE_RESET_TO_FACTORY_UPDATE.
    /// </summary>
    private async void OnResetSelectedProductToFactorySettingsRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_RESET_TO_FACTORY_UPDATE);
        if (selectedLicensiedProductVMs.Any())
        {
            ModalParameters parameters = new();

            parameters.Add("Products", selectedLicensiedProductVMs.Select(pVM => (ProductDTO)pVM).ToArray());

            ModalResult resultModal = await _modalService
                .Show<ResetToFactoryUpdateComponent>(
                        _localize["Reset to factory settings for the selected products"],
                        parameters
                ).Result;
        }
    }

    /// <summary>
    /// Saves the IDs of the licensed selection through the local store, then moves to the charts
    /// page. Nothing is saved when more than MAX_CHART_PRODUCT_NUMBER products qualify.
    /// </summary>
    private async void OnDisplaySelectedProductChartsRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_PRODUCT_RECORDS);
        if (selectedLicensiedProductVMs.Any())
        {
            string[] selectedProductVMIds = selectedLicensiedProductVMs.Select(pVM => pVM.UniqueId).ToArray();
            if (!selectedProductVMIds.Any())
            {
                _toastService.ShowWarning(_localize["Please select at least one product"]);
                return;
            }

            if (selectedProductVMIds.Length > MAX_CHART_PRODUCT_NUMBER)
            {
                _toastService.ShowWarning(_localize[$"You cannot display charts for more than {MAX_CHART_PRODUCT_NUMBER} products"]);
                return;
            }

            await _localStoreService.SetFormattedSelectedProductIdsAsync(selectedProductVMIds);
            // The false argument keeps this a client-side navigation instead of a full page
            // reload.
            _navigationManager.NavigateTo("/Charts", false);
        }
    }

    /// <summary>
    /// LED tracking status modal, gated by HANDLE_UPDATE_LED_TRACKING_STATUS_ACTION.
    /// </summary>
    private async void OnUpdateSelectedProductLedTrackingStatusesRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_UPDATE_LED_TRACKING_STATUS_ACTION);
        if (selectedLicensiedProductVMs.Any())
        {
            ModalParameters parameters = new();

            parameters.Add("Products", selectedLicensiedProductVMs.Select(pVM => (ProductDTO)pVM).ToArray());

            ModalResult resultModal = await _modalService
                .Show<UpdateLedTrackingStatusActionComponent>(
                    _localize["Update led tracking status"],
                    parameters
                ).Result;
        }
    }

    /// <summary>
    /// The ping test accepts at most two licensed products. With 3 it shows a warning and opens no
    /// modal.
    /// </summary>
    private async void OnRunPingTestRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_RUN_PING_TEST_DATA_ACTION);
        if (selectedLicensiedProductVMs.Any())
        {
            if(selectedLicensiedProductVMs.Count() > 2)
            {
                _toastService.ShowWarning(_localize["You cannot run ping test using more than 2 products"]);
                return;
            }

            ModalParameters parameters = new();

            parameters.Add("Products", selectedLicensiedProductVMs.Select(pVM => (ProductDTO)pVM).ToArray());

            ModalResult resultModal = await _modalService
                .Show<RunPingTestActionComponent>(
                    _localize["Run ping test"],
                    parameters
                ).Result;
        }
    }

    /// <summary>
    /// Bandwidth test with the same two-product limit, gated by
    /// HANDLE_RUN_BANDWIDTH_TEST_DATA_ACTION.
    /// </summary>
    private async void OnRunBandwidthTestRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_RUN_BANDWIDTH_TEST_DATA_ACTION);
        if (selectedLicensiedProductVMs.Any())
        {
            if (selectedLicensiedProductVMs.Count() > 2)
            {
                _toastService.ShowWarning(_localize["You cannot run bandwidth (iPerf) test using more than 2 products"]);
                return;
            }

            ModalParameters parameters = new();

            parameters.Add("Products", selectedLicensiedProductVMs.Select(pVM => (ProductDTO)pVM).ToArray());

            ModalResult resultModal = await _modalService
                .Show<RunBandwidthTestActionComponent>(
                    _localize["Run bandwidth (iPerf) test"],
                    parameters
                ).Result;
        }
    }

    /// <summary>
    /// Clear storage is gated by the high-volume data collection feature.
    /// </summary>
    private async void OnClearSelectedProductStorageRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_HIGH_VOLUME_DATA_COLLECTION_SETTINGS_UPDATE);
        if (selectedLicensiedProductVMs.Any())
        {
            ModalParameters parameters = new();

            parameters.Add("Products", selectedLicensiedProductVMs.Select(pVM => (ProductDTO)pVM).ToArray());

            ModalResult resultModal = await _modalService
                .Show<ClearStoredProductDataComponent>(
                    _localize["Clear product storage"],
                    parameters
                ).Result;
        }
    }

    /// <summary>
    /// Reboot is gated by HANDLE_UPDATE_LED_TRACKING_STATUS_ACTION.
    /// </summary>
    private async void OnRebootSelectedProductsRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_UPDATE_LED_TRACKING_STATUS_ACTION);
        if (selectedLicensiedProductVMs.Any())
        {
            ModalParameters parameters = new();

            parameters.Add("Products", selectedLicensiedProductVMs.Select(pVM => (ProductDTO)pVM).ToArray());

            ModalResult resultModal = await _modalService
                .Show<RebootProductActionComponent>(
                    _localize["Reboot"],
                    parameters
                ).Result;
        }
    }

    /// <summary>
    /// Pings the licensed selection through one API call, with no modal. It shows one toast per
    /// answer: status code 0 reports the address as reachable, and any other code reports it as
    /// unreachable.
    /// </summary>
    private async void OnPingSelectedProductsRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.HANDLE_RUN_PING_TEST_DATA_ACTION);
        if (selectedLicensiedProductVMs.Any())
        {
            var answers = await _productService.GetMultipleProductPingStatusAPI(new MultipleItemRequestDTO() { ItemIds = selectedLicensiedProductVMs.Select(p => p.UniqueId).ToArray() });
            foreach (var answer in answers)
            {
                if (answer.StatusCode == 0)
                {
                    _toastService.ShowInfo("The product having the IPv4 address " + answer.ProductIPAddress + " is reachable.");
                }
                else
                {
                    _toastService.ShowError("The product having the IPv4 address " + answer.ProductIPAddress + " is unreachable.");
                }
            }
        }
    }

    /// <summary>
    /// Configuration validation, gated by ProductDetailsActionEnabled.
    /// </summary>
    private async void OnValidateSelectedProductsRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.ProductDetailsActionEnabled);
        if (selectedLicensiedProductVMs.Any())
        {

            ModalParameters parameters = new();

            parameters.Add("Products", selectedLicensiedProductVMs.Select(pVM => (ProductDTO)pVM).ToArray());

            ModalResult resultModal = await _modalService
                .Show<ValidateConfigurationActionComponent>(
                    _localize["Validate configuration"],
                    parameters
                ).Result;
        }
    }

    /// <summary>
    /// Export passes the view models themselves under "ProductVMs", not ProductDTO casts, so the
    /// modal gets the display fields.
    /// </summary>
    private async void OnExportSelectedProductsRequested()
    {
        var selectedLicensiedProductVMs = await GetLicensiedSelectedProductsAsync(ELicensedFeature.ProductExportActionEnabled);
        if (selectedLicensiedProductVMs.Any())
        {
            ModalParameters parameters = new();
            parameters.Add("ProductVMs", selectedLicensiedProductVMs.ToArray());

            ModalResult resultModal = await _modalService
                .Show<ProductExportComponent>(
                        _localize["Export products to CSV"],
                        parameters
                ).Result;
        }
    }

    /// <summary>
    /// Deletion skips the license filter and acts on every selected product once the user confirms.
    /// Errors from the API call are shown as a toast.
    /// </summary>
    private async void OnDeleteSelectedProductsRequested()
    {
        var selectedProductVMs = GetSelectedProductVMs();
        if (!selectedProductVMs.Any())
        {
            _toastService.ShowWarning(_localize["Please select at least one product"]);
            return;
        }

        ModalParameters parameters = new();
        parameters.Add("Text", _localize["Are you sure you want to remove the selected products?"].Value);

        var resultModal = await _modalService.Show<ConfirmationComponent>(_localize["Remove product"], parameters).Result;

        if (resultModal is not null && !resultModal.Cancelled)
        {
            if (resultModal.Data?.ToString() == "OKResult")
            {
                try
                {
                    await _productService.DeleteMultipleItemsAPI(selectedProductVMs.Select(pVM => pVM.UniqueId).ToArray());
                }
                catch (Exception ex)
                {
                    _toastService.ShowError(_localize["An error has occured, error : " + ex.Message]);
                }
            }
        }
    }

    /// <summary>
    /// Opens the association modal chosen by the injected component. It needs no selection.
    /// </summary>
    private async void OnAssociateNewProductsRequested()
    {
        ModalResult resultModal = await _modalService
                .Show(
                        _productAssociationComponent.GetAssociationComponentType(),
                        _localize["Associate new products"]
                ).Result;
    }

    /// <summary>
    /// Sends the current license of every selected product, whatever its level, and sets
    /// IsForActivation to true. Exceptions while opening the modal become an error toast.
    /// </summary>
    private async void OnUpdateProductLicensesRequested()
    {
        var selectedProductVMs = GetSelectedProductVMs();
        if (!selectedProductVMs.Any())
        {
            _toastService.ShowWarning(_localize["Please select at least one product"]);
            return;
        }
        try
        {

            ModalParameters parameters = new();

            parameters.Add("ProductLicenses", selectedProductVMs.Select(pVM => ((ProductDTO)pVM).CurrentLicense!).ToArray());
            parameters.Add("IsForActivation", true);

            var resultModal = await _modalService.Show(
                                                _productLicenseUpdateComponent.GetProductLicenseUpdateComponentType(),
                                                _localize["Update licenses for the selected products"],
                                                parameters).Result;
        }
        catch (Exception ex)
        {
            _toastService.ShowError(_localize["An error has occured, error : " + ex.Message]);
        }

    }

    /// <summary>
    /// Same license modal as activation, but with IsForActivation set to false.
    /// </summary>
    private async void OnDeactivateProductLicensesRequested()
    {
        var selectedProductVMs = GetSelectedProductVMs();
        if (selectedProductVMs is null || !selectedProductVMs.Any())
        {
            _toastService.ShowWarning(_localize["Please select at least one product"]);
            return;
        }

        try
        {

            ModalParameters parameters = new();

            parameters.Add("ProductLicenses", selectedProductVMs.Select(pVM => ((ProductDTO)pVM).CurrentLicense!).ToArray());
            parameters.Add("IsForActivation", false);
            var modalResult = await _modalService.Show(
                                                _productLicenseUpdateComponent.GetProductLicenseUpdateComponentType(),
                                                _localize["Update licenses for the selected products"],
                                                parameters).Result;
        }
        catch (Exception ex)
        {
            _toastService.ShowError(_localize["An error has occured, error : " + ex.Message]);
        }
    }


    #endregion

    #region ISubscriber Methods

    /// <summary>
    /// Each data signal below reloads the whole list, and the reload keeps selections by UniqueId.
    /// </summary>
    public async void Handle(ProductUpdatedWebAssemblySignal obj)
    {
        await RefreshProductsAsync();
    }

    public async void Handle(ProductStatusUpdatedWebAssemblySignal obj)
    {
        await RefreshProductsAsync();
    }

    public async void Handle(GroupProductAssociationUpdatedWebAssemblySignal obj)
    {
        await RefreshProductsAsync();
    }

    /// <summary>
    /// A group change also returns to the first page before reloading.
    /// </summary>
    public async void Handle(CurrentGroupChangedWebAssemblySignal obj)
    {
        _currentPage = 0;
        await RefreshProductsAsync();
    }

    public async void Handle(ClientSettingUpdatedWebAssemblySignal obj)
    {
        await RefreshProductsAsync();
    }

    /// <summary>
    /// Only clears the local selection. Unlike the toggle methods, it publishes no signal.
    /// </summary>
    public async void Handle(CloseProductDetailRequestedWebAssemblySignal signal)
    {
        _selectedProductVM = null;
    }

    #endregion

    #region Map specific methods

    /// <summary>
    /// Builds the marker icon HTML. Its colour comes from the product state, and a selected product
    /// gets a blue glow, a blinking pin and a localised title. The blink keyframes are embedded in
    /// every icon.
    /// </summary>
    public string GetMarkerIconContent(ProductVM productVM)
    {
        StringBuilder icon = new();
        // For example, a selected product gets a 10px blue glow, and an unselected one gets none.
        string selctedIconGlow = productVM.IsSelected  ? "0 0 10px 5px rgba(0, 148, 255, 0.9)":"none";
        string productStateColor = productVM.ProductStateColor;
        string selectedProductTitle = productVM.IsSelected ? $"{_localize["product is selected"]}" :"";
        string pinIconSize = "font-size: 1.75em; color: white;";
        if (productVM.IsSelected)
        {
            pinIconSize += " animation: blinker 1s linear infinite;";
        }

        icon.AppendLine("<style>@keyframes blinker { 50% { opacity: 0; } }</style>");
        icon.AppendLine("<div class=\"row no-gutters\">");
        icon.AppendLine("    <div class=\"col-6 d-flex flex-column\">");
        icon.AppendLine($"        <div class=\"status-ico-xs\" style=\"background-color:{productStateColor};" +
                                               $"box-shadow:{selctedIconGlow};\">");
        icon.AppendLine($"            <i class=\"fas fa-map-pin\" style=\"{pinIconSize}\" title=\"{selectedProductTitle}\"></i>");
        icon.AppendLine($"        </div>");
        icon.AppendLine("    </div>");
        icon.AppendLine("</div>");

        return icon.ToString();
    }

    /// <summary>
    /// Builds the popup card shown for a marker. Clicking it calls window.OnProductDetailRequested
    /// with the product's UniqueId, which reaches the JSInvokable overload below.
    /// </summary>
    public string GetMarkerContent(ProductVM productVM)
    {
        StringBuilder markerSb = new ();
        markerSb.AppendLine("<div class=\"small-box mx-2 display-tick custom-popup-content\" style=\"cursor: pointer; background-color: #f8f9fa; height: 300px; flex: 1 1 420px; margin:0px !important;\">");
        markerSb.AppendLine("    <div style=\"position: absolute; top:10px;right:10px;z-index:10;\">");
        markerSb.AppendLine("    </div>");

        // The ID is first escaped as a JavaScript string and then HTML-encoded, because it sits
        // inside a quoted script within an HTML attribute.
        markerSb.AppendLine($"    <div class=\"inner container-fluid no-gutters d-flex flex-column mb-1\" style=\"color:{productVM.ProductStateColor}\" onclick=\"window.OnProductDetailRequested('{WebUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(productVM.UniqueId))}')\">");
        markerSb.AppendLine("        <div class=\"row no-gutters\">");
        markerSb.AppendLine("            <div class=\"col-12\">");
        // The product code is URL-escaped into the path, and onerror swaps in a fixed fallback
        // photo URL when loading fails.
        markerSb.AppendLine($"                <img src=\"/api/Photo/large/{Uri.EscapeDataString(Convert.ToString(productVM.Code) ?? string.Empty)}\" onerror=\"this.src='/api/Photo/large/-1'\" width=\"100\" height=\"100\"/>"); // we use the photo API to load the photo corresponding to the product
        markerSb.AppendLine("            </div>");
        markerSb.AppendLine("        </div>");
        markerSb.AppendLine("        <div class=\"row no-gutters\">");
        markerSb.AppendLine("            <div class=\"col-12 produit-card\">");
        markerSb.AppendLine($"                <label class=\"m-0\">{_localize["Serial Number"]} :</label>");
        // Text fields pass through EncodeMarkerText so characters such as < and & appear literally
        // in the popup.
        markerSb.AppendLine($"                {EncodeMarkerText(productVM.SerialNumber)}");
        markerSb.AppendLine("            </div>");
        markerSb.AppendLine("        </div>");
        markerSb.AppendLine("        <div class=\"row no-gutters\">");
        markerSb.AppendLine("            <div class=\"col-12 produit-card\">");
        markerSb.AppendLine($"                <label class=\"m-0\">{_localize["Product Id"]} :</label>");
        markerSb.AppendLine($"                {EncodeMarkerText(productVM.UniqueId)}");
        markerSb.AppendLine("            </div>");
        markerSb.AppendLine("        </div>");
        markerSb.AppendLine("        <div class=\"row no-gutters\">");
        markerSb.AppendLine("            <div class=\"col-12 produit-card\">");
        markerSb.AppendLine($"                <label class=\"m-0\">{_localize["Configuration State"]} :</label>");
        markerSb.AppendLine($"                {EncodeMarkerText(productVM.ProductConfigurationStateDescription)}");
        markerSb.AppendLine("            </div>");
        markerSb.AppendLine("        </div>");
        markerSb.AppendLine("        <div class=\"row no-gutters\">");
        markerSb.AppendLine("            <div class=\"col-12 produit-card\">");
        markerSb.AppendLine($"                <label class=\"m-0\">{_localize["Firmware Version"]} :</label>");
        markerSb.AppendLine($"                {EncodeMarkerText(productVM.Version)}");
        markerSb.AppendLine("            </div>");
        markerSb.AppendLine("        </div>");
        markerSb.AppendLine("        <div class=\"row no-gutters\">");
        markerSb.AppendLine("            <div class=\"col-12 produit-card\">");
        markerSb.AppendLine($"                <label class=\"m-0\">{_localize["Hostname"]} :</label>");
        markerSb.AppendLine($"                {EncodeMarkerText(productVM.Hostname)}");
        markerSb.AppendLine("            </div>");
        markerSb.AppendLine("        </div>");
        markerSb.AppendLine("        <div class=\"row no-gutters\">");
        markerSb.AppendLine("            <div class=\"col-12 produit-card\">");
        markerSb.AppendLine($"                <label class=\"m-0\">{_localize["Description"]} :</label>");
        markerSb.AppendLine($"                {EncodeMarkerText(productVM.Description)}");
        markerSb.AppendLine("            </div>");
        markerSb.AppendLine("        </div>");
        markerSb.AppendLine("        <div class=\"row no-gutters\">");
        markerSb.AppendLine("            <div class=\"col-12 produit-card\">");
        markerSb.AppendLine($"                <label class=\"m-0\">{_localize["Default IP Address "]} :</label>" +
                             $" {EncodeMarkerText(productVM.IPAddress)}");
        markerSb.AppendLine("            </div>");
        markerSb.AppendLine("        </div>");
        markerSb.AppendLine("        <div class=\"row no-gutters\">");
        markerSb.AppendLine("            <div class=\"col-12 produit-card\">");
        markerSb.AppendLine($"                <label class=\"m-0\">{_localize["Last Connection"]} :</label>");
        markerSb.AppendLine($"                {EncodeMarkerText(productVM.LastConnection)}");
        markerSb.AppendLine("            </div>");
        markerSb.AppendLine("        </div>");
        markerSb.AppendLine("        <div class=\"row no-gutters\">");
        markerSb.AppendLine("            <div class=\"col-12 produit-card\">");
        markerSb.AppendLine($"                 <label class=\"m-0\">{_localize["License Level"]} :</label>");
        markerSb.AppendLine($"                {productVM.LicenseLevel.GetDescription()}");
        markerSb.AppendLine("            </div>");
        markerSb.AppendLine("        </div>");
        markerSb.AppendLine("        <div class=\"row no-gutters\">");
        markerSb.AppendLine("            <div class=\"col-12 produit-card ms-n2\">");
        // Each role badge is hidden with d-none when its count is zero, so only the roles the
        // product has are shown.
        markerSb.AppendLine($"                <div class=\"mx-2 my-1 {(productVM.Role.MeshWirelessInterfacesNumber > 0 ? "d-inline-block" : "d-none")}\">");
        markerSb.AppendLine($"                    <h6 title=\"{_localize["Nb of meshes roles"]}\">");
        markerSb.AppendLine("                        <i class=\"fas fa-th me-1\" style=\"color:#8A2BE2;\"></i>");
        markerSb.AppendLine($"                        <span class=\"badge badge-secondary\">{productVM.Role.MeshWirelessInterfacesNumber}</span>");
        markerSb.AppendLine($"                    </h6>");
        markerSb.AppendLine($"                </div>");
        markerSb.AppendLine($"                <div class=\"mx-2 my-1 {(productVM.Role.AccessPointWirelessInterfacesNumber > 0 ? "d-inline-block" : "d-none")}\">");
        markerSb.AppendLine($"                    <h6 title=\"{_localize["Nb of APs roles"]}\">");
        markerSb.AppendLine("                        <i class=\"fas fa-broadcast-tower me-1\" style=\"color:#4169E1;\"></i>");
        markerSb.AppendLine($"                        <span class=\"badge badge-secondary\">{productVM.Role.AccessPointWirelessInterfacesNumber}</span>");
        markerSb.AppendLine($"                    </h6>");
        markerSb.AppendLine($"                </div>");
        markerSb.AppendLine($"                <div class=\"mx-2 my-1 {(productVM.Role.ClientWirelessInterfacesNumber > 0 ? "d-inline-block" : "d-none")}\">");
        markerSb.AppendLine($"                    <h6 title=\"{_localize["Nb of clients roles"]}\">");
        markerSb.AppendLine("                        <i class=\"fas fa-network-wired me-1\" style=\"color:#A9A9A9;\"></i>");
        markerSb.AppendLine($"                        <span class=\"badge badge-secondary\">{productVM.Role.ClientWirelessInterfacesNumber}</span>");
        markerSb.AppendLine($"                    </h6>");
        markerSb.AppendLine($"                </div>");
        markerSb.AppendLine($"            </div>");
        markerSb.AppendLine($"        </div>");
        markerSb.AppendLine($"    </div>");
        markerSb.AppendLine($"</div>");
        // Sets the map popup content margin to zero so the card fills the popup.
        markerSb.AppendLine($"<style>.leaflet-popup-content {{ margin: 0px; }}</style>");

        return markerSb.ToString();
    }

    /// <summary>
    /// Converts any value to text and HTML-encodes it. For example, "A&lt;B" becomes "A&amp;lt;B".
    /// A null value gives an empty string.
    /// </summary>
    private static string EncodeMarkerText(object? value)
    {
        return WebUtility.HtmlEncode(Convert.ToString(value)) ?? string.Empty;
    }

    /// <summary>
    /// Called from a map popup with a product ID. An empty ID, or one not in the current filtered
    /// list, is ignored. Otherwise it toggles the detail panel with the same three cases as the
    /// table-row overload.
    /// </summary>
    [JSInvokable]
    public void OnProductDetailRequested(string uniqueId)
    {
        if (!string.IsNullOrEmpty(uniqueId))
        {
            var selectedProductVM = _productVMs?.Where(x => x.UniqueId == uniqueId).FirstOrDefault();
            if (selectedProductVM != null)
            {
                try
                {
                    if (_selectedProductVM == null)
                    {
                        _selectedProductVM = selectedProductVM;
                        _signalManager.PublishWebAssemblySignal(
                            new ProductDetailRequestedWebAssemblySignal(selectedProductVM)
                        );
                    }
                    else if (_selectedProductVM.UniqueId == selectedProductVM.UniqueId)
                    {
                        _selectedProductVM = null;
                        _signalManager.PublishWebAssemblySignal(
                            new CloseProductDetailRequestedWebAssemblySignal()
                        );
                    }
                    else
                    {
                        _selectedProductVM = selectedProductVM;
                        _signalManager.PublishWebAssemblySignal(
                            new ProductDetailRequestedWebAssemblySignal(selectedProductVM)
                        );
                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

    }

    /// <summary>
    /// Opens the map view creation modal at the map script's request.
    /// </summary>
    [JSInvokable]
    public async Task OnAddMapViewRequested()
    {

        ModalResult resultModal = await _modalService.Show<MapViewCreationComponent>(_localize["Add a new map view"]).Result;
    }

    /// <summary>
    /// Asks for confirmation and then deletes the map view through the service. On success it asks
    /// JavaScript to redraw the map view table and shows a success toast. A failed deletion or a
    /// null response shows an error toast.
    /// </summary>
    [JSInvokable]
    public async Task OnDeleteMapViewRequested(int id)
    {
        ModalParameters parameters = new();
        parameters.Add("Text", _localize["Do you really want to delete this map view ?"].Value);

        var resultModal = await _modalService.Show<ConfirmationComponent>(_localize["Delete the selected  map view"], parameters).Result;

        if (resultModal is not null && !resultModal.Cancelled)
        {
            if (resultModal.Data?.ToString() == "OKResult")
            {
                DeleteOperationResponseDTO response = await _mapViewService.DeleteMapView(id);
                if (response is not null)
                {
                    if (response.IsDeleted)
                    {
                        await _jsRuntime.InvokeVoidAsync("RefreshMapViewTable");
                        _toastService.ShowSuccess(_localize["The selected map view has been successfully deleted."]);
                    }
                    else
                    {
                        _toastService.ShowError(_localize["An error has occured, error : " + response.ErrorMessage]);
                    }
                }
                else
                {
                    _toastService.ShowError(_localize["No response from server"]);
                }
            }
        }
    }

    /// <summary>
    /// Returns the current user's saved map views to the calling JavaScript.
    /// </summary>
    [JSInvokable]
    public async Task<List<MapViewDTO>> GetAllUserMapView()
    {
        return await _mapViewService.GetAllUserMapView(); ;
    }

    #endregion
}
