/*
 * Shows a side panel with the details of one selected product and launches actions on it. A
 * ProductDetailRequested signal builds a ProductVM from the received DTO and the cached client
 * settings. It then loads that product's wireless elements and client-role wireless interfaces,
 * and opens the panel when the DTO has an id. The selected VM, the open flag and the client
 * settings are shared by all handlers. Product, group and settings signals refresh them, and close
 * signals or navigation clear them. Most action handlers check the product's license level for one
 * feature, then open a modal, navigate, or show a localized error toast.
 */
using Allanor.WaveManager.Client.Components.ProductLogComponents;
using System;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.SignalR;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using System.Threading.Tasks;
using System.Linq;
using Allanor.WaveManager.Client.Components.ActionComponents;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;
using System.Collections.Generic;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Allanor.WaveManager.Shared.DTO.Actions;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents
{
    public partial class ProductDetailComponent : WMComponentBase, 
        IListener<ProductUpdatedWebAssemblySignal>,
        IListener<GroupProductAssociationUpdatedWebAssemblySignal>,
        IListener<ReferenceConfigurationUpdatedServerSignal>,
        IListener<ProductDetailRequestedWebAssemblySignal>,
        IListener<CloseProductDetailRequestedWebAssemblySignal>,
        IListener<ClientSettingUpdatedWebAssemblySignal>
    {
        [Inject]
        private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; }


        #region Local Fields

        /// <summary>
        /// Wireless elements of the selected product, replaced wholesale by RefreshProductItemData.
        /// It starts as an empty list so the view can enumerate it before any load has finished.
        /// </summary>
        private List<WirelessElementDTO> _productWirelessElements = new List<WirelessElementDTO>();
        /// <summary>
        /// Holds only interfaces whose Role is Client; the filtering happens at load time, not in
        /// the view.
        /// </summary>
        private List<WirelessInterfaceDTO> _productClientWirelessInterfaces = new List<WirelessInterfaceDTO>();
        /// <summary>
        /// The product currently shown. It is set by a detail request signal, replaced with a fresh
        /// instance by RefreshSelectProductDataAsync, and set to null by the close paths. The
        /// action handlers read it directly, so they assume a product has been selected.
        /// </summary>
        private ProductVM _currentSelectedProductVM;
        /// <summary>
        /// Loaded at initialization and reloaded on every settings signal; passed into each new
        /// ProductVM so displayed values follow the current client settings.
        /// </summary>
        private ClientSettingDTO _currentClientSettings;
        /// <summary>
        /// Drives _openClass; it can be false while a product is still selected, for example after
        /// OnCloseClicked.
        /// </summary>
        private bool _isOpen = false;
        /// <summary>
        /// True only while OnWebServerButtonClicked waits on the JavaScript reachability probe; the
        /// finally block resets it even when the probe throws.
        /// </summary>
        private bool _isWebServerButtonDisabled = false;

        private string suspension = " ...";
        #endregion

        #region Inject fields
        [Inject]
        private IStringLocalizer<ProductDetailComponent> _localize { get; set; }
        [Inject]
        private ProductService _productService { get; set; }
        [Inject]
        private WirelessElementService _wirelessElementService { get; set; }
        [Inject]
        private WirelessInterfaceService _wirelessInterfaceService { get; set; }
        [Inject]
        private Blazored.Toast.Services.IToastService _toastService { get; set; }
        [Inject]
        private NavigationManager _navigationManager { get; set; }
        [Inject]
        private IModalService _modalService { get; set; }
        [Inject]
        private ReferenceConfigurationService _referenceConfigurationService { get; set; }
        [Inject]
        private Services.HttpServices.SettingServices.ClientSettingService _clientSettingService { get; set; }
        [Inject]
        private Shared.LicensedFeatureManagers.ILicensedFeatureManager _licensedFeatureManager { get; set; }
        [Inject]
        private IJSRuntime _jsRuntime { get; set; }
        #endregion

        /// <summary>
        /// CSS class for the panel: "open" when _isOpen is true, otherwise "close".
        /// </summary>
        private string _openClass => _isOpen ? "open" : "close";

        /// <summary>
        /// Hands JavaScript a reference to this component so script code can call back into it. It
        /// then caches the client settings so that the first detail request signal can build a
        /// ProductVM with them.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var dotNetRef = DotNetObjectReference.Create(this);
            await _jsRuntime.InvokeVoidAsync("InitConnectionDotNetReference", dotNetRef);

            _currentClientSettings = await _clientSettingService.GetCurrentItemAsync();
            base.OnInitializedAsync();
        }


        /// <summary>
        /// Hides the panel and broadcasts the close signal to listeners. The selected product is
        /// not cleared by this method itself, only hidden.
        /// </summary>
        public void OnCloseClicked(MouseEventArgs args)
        {
            this._isOpen = false;
            _signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());
            StateHasChanged();
        }

        /// <summary>
        /// Fire-and-forget loader. Callers do not await it, so the panel may render before the
        /// lists arrive, and the final StateHasChanged re-renders once they do. Any failure is
        /// written to the console and the lists keep their last values.
        /// </summary>
        private async void RefreshProductItemData()
        {
            try
            {
                // When the selected product's license does not cover FilterProductDetails, both
                // lists keep their current contents and no request is made.
                if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.FilterProductDetails))
                {
                    // The two requests run one after the other, both keyed by the selected
                    // product's UniqueId.
                    var wirelessElements = await _wirelessElementService.GetFilteredProductItemsAPI(_currentSelectedProductVM.UniqueId);
                    _productWirelessElements = wirelessElements.ToList();

                    var wirelessInterfaces = await _wirelessInterfaceService.GetFilteredProductItemsAPI(_currentSelectedProductVM.UniqueId);
                    // Example: of three returned interfaces where two have Role Client, only those
                    // two are kept.
                    _productClientWirelessInterfaces = wirelessInterfaces.Where(wi => wi.Role == EWirelessRole.Client).ToList();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            // Ensures the view always receives a non-null list to enumerate, whatever happened in
            // the try block.
            if (_productWirelessElements == null)
            {
                _productWirelessElements = new List<WirelessElementDTO>();
            }

            if (_productClientWirelessInterfaces == null)
            {
                _productClientWirelessInterfaces = new List<WirelessInterfaceDTO>();
            }

            // Needed because this runs after awaits outside the normal event cycle, so Blazor
            // would not re-render on its own.
            StateHasChanged();
        }

        /// <summary>
        /// Shared exit path for buttons that leave the panel for another page. The order is: clear
        /// the selection, hide the panel, publish the close signal, render, then navigate.
        /// Listeners therefore see the close before the route changes.
        /// </summary>
        private void CloseAndNavigatieTo(string navigateTo)
        {
            if (_currentSelectedProductVM != null)
            {
                _currentSelectedProductVM = null;
            }

            this._isOpen = false;
            _signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());
            StateHasChanged();

            _navigationManager.NavigateTo(navigateTo);
        }

        /// <summary>
        /// Re-fetches the selected product from the server and rebuilds its VM. The id is captured
        /// before the await and compared again afterwards, so a result that arrives after the panel
        /// was closed or switched is dropped. Example: product A is selected and the request goes
        /// out, then B is selected; the ids differ and A's data is ignored.
        /// </summary>
        private async Task RefreshSelectProductDataAsync()
        {
            if (_currentSelectedProductVM is not null)
            {
                var selectedUniqueId = _currentSelectedProductVM.UniqueId;
                // Filters on the DTO Id matching the VM's UniqueId; only the first match is used.
                var productsUpdated = await _productService.GetFilteredItemsAsync(p => p.Id == selectedUniqueId);

                var productDTO = productsUpdated.FirstOrDefault();
                if (productDTO is not null && _currentSelectedProductVM is not null && _currentSelectedProductVM.UniqueId == selectedUniqueId)
                {
                    // Building a new VM rather than mutating the old one picks up both the fresh
                    // DTO and the current client settings. This also reopens the panel.
                    _currentSelectedProductVM = new ProductVM(productDTO, _currentClientSettings);
                    this._isOpen = true;
                    // Reloads the wireless lists for the refreshed product without awaiting them.
                    RefreshProductItemData();
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Opens the syslog page for the product. The route carries the product id and the integer
        /// value of EProductLogType.Syslog. The panel is closed before navigation; unlicensed
        /// products get an error toast and stay on the panel.
        /// </summary>
        public void OnOpenSyslogClicked(MouseEventArgs args)
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_PRODUCT_SYSLOGS))
            {
                CloseAndNavigatieTo($"/ProductLog/{_currentSelectedProductVM.UniqueId}/{(int)(EProductLogType.Syslog)}");
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Same as the syslog button but with the WmLog log type and its own license feature.
        /// </summary>
        public void OnOpenWmlogClicked(MouseEventArgs args)
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_PRODUCT_WMLOGS))
            {
                CloseAndNavigatieTo($"/ProductLog/{_currentSelectedProductVM.UniqueId}/{(int)(EProductLogType.WmLog)}");
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// The only navigation button here without a license check; it goes to the reference
        /// configurations page.
        /// </summary>
        public void OnManageReferenceConfigurationWmlogClicked(MouseEventArgs args)
        {
            CloseAndNavigatieTo($"/Resources/ReferenceConfigurations");
        }

        /// <summary>
        /// Opens the validation modal with a one-element product array, built from the VM's
        /// conversion to ProductDTO. Awaiting Result keeps the handler alive until the modal
        /// closes; the result itself is not used.
        /// </summary>
        public async void OnValidateClicked(MouseEventArgs args)
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.ValidateProductConfiguration))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Products", new ProductDTO[] { (ProductDTO)_currentSelectedProductVM });

                var formModal = _modalService.Show<ValidateConfigurationActionComponent>(_localize["Validate configuration"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Asks the server for the ping status of this single product id and shows one toast per
        /// response. A StatusCode of 0 counts as reachable and any other value as unreachable. An
        /// empty response collection shows no toast.
        /// </summary>
        public async void OnPingClicked()
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_RUN_PING_TEST_DATA_ACTION))
            {
                // The multi-item request type is reused with exactly one id.
                var requestDTO = new MultipleItemRequestDTO()
                {
                    ItemIds = new string[] { _currentSelectedProductVM.UniqueId }
                };

                var responses = await _productService.GetMultipleProductPingStatusAPI(requestDTO);
                foreach (var response in responses)
                {
                    if (response.StatusCode == 0)
                    {
                        _toastService.ShowSuccess(Localize["Product reachable"]);
                    }
                    else
                    {
                        _toastService.ShowError(Localize["Product unreachable"]);
                    }
                }
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Common body of the two save buttons. It asks the server to store the product's
        /// configuration as a reference of the given type, then reports IsCreated as a success or
        /// error toast. A null response shows nothing, and exceptions are only written to the
        /// console.
        /// </summary>
        private async Task SaveReferenceConfigurationAsync(EReferenceConfigurationType type)
        {
            try
            {
                if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_DOWNLOAD_CONFIGURATION_FILE_ACTION))
                {
                    var productReferenceConfigurationUploadResponse = await _referenceConfigurationService.UploadProductReferenceConfigurationAPI(new ProductReferenceConfigurationUploadRequestDTO()
                    {
                        ReferenceConfigurationType = type,
                        ProductId = _currentSelectedProductVM.UniqueId,
                    });

                    if (productReferenceConfigurationUploadResponse is not null)
                    {
                        if (productReferenceConfigurationUploadResponse.IsCreated)
                        {
                            // The toast names the product using ForItemId from the response, and
                            // the type's description in lower case.
                            _toastService.ShowSuccess(_localize[$"The {type.GetDescription().ToLower()} has been saved for the product {productReferenceConfigurationUploadResponse.ForItemId}"]);
                        }
                        else
                        {
                            // Includes the server's ErrorMessage so the user sees why the save was
                            // refused.
                            _toastService.ShowError(_localize[$"Cannot save the {type.GetDescription().ToLower()} for the product {productReferenceConfigurationUploadResponse.ForItemId}. Error : {productReferenceConfigurationUploadResponse.ErrorMessage}"]);
                        }

                        StateHasChanged();
                    }
                }
                else
                {
                    _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Saves the product's configuration as a reference of the ConfigurationFile type.
        /// </summary>
        public async Task OnSaveReferenceConfigurationFileClicked()
        {
            await SaveReferenceConfigurationAsync(EReferenceConfigurationType.ConfigurationFile);
        }

        /// <summary>
        /// Saves the product's configuration as a reference of the ConfigurationTemplate type.
        /// </summary>
        public async Task OnSaveReferenceConfigurationTemplateClicked()
        {
            await SaveReferenceConfigurationAsync(EReferenceConfigurationType.ConfigurationTemplate);
        }

        /// <summary>
        /// Starts a WiFi scan on the named wireless element after the user confirms. Navigation
        /// happens only when the modal result exists, is not cancelled and carries the OK result.
        /// Unlike the log buttons, the panel is not closed before navigating.
        /// </summary>
        public async void OnWiFiScanClicked(string wirelessElementName)
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_GET_CURRENT_WIFI_SCAN_DATA_ACTION))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Text", Localize["The WiFi will be disabled during the scan. Would you like to continue ?"].Value);

                var formModal = _modalService.Show<ConfirmationComponent>(Localize["WiFi scan"], modalParameters);
                var result = await formModal.Result;
                if (result is not null)
                {
                    if (!result.Cancelled)
                    {
                        // Data is compared through its string form; a null Data yields null and so
                        // never matches the OK result.
                        if (result.Data?.ToString() == ConfirmationComponent.ModalResult.OKResult.ToString())
                        {
                            _navigationManager.NavigateTo($"/WiFiScan/{_currentSelectedProductVM.UniqueId}/{wirelessElementName}");
                        }
                    }
                }
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Opens the reboot modal for this product alone; the same modal takes an array, so one
        /// product is wrapped in a one-element array.
        /// </summary>
        public async void OnRebootClicked(MouseEventArgs args)
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_REBOOT_PRODUCT_ACTION))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Products", new ProductDTO[] { (ProductDTO)_currentSelectedProductVM });

                var formModal = _modalService.Show<RebootProductActionComponent>(_localize["Reboot"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Navigates to the roaming trace page for the given wireless interface id; the panel is
        /// not closed first.
        /// </summary>
        public void OnRoamingClicked(int wirelessInterfaceId)
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.ProcessRoamingTest))
            {
                _navigationManager.NavigateTo($"/RoamingTrace/{_currentSelectedProductVM.UniqueId}/{wirelessInterfaceId}");
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Removal has no license check but requires confirmation. Any exception, including one
        /// from the remove call, is shown to the user as an error toast with its message.
        /// </summary>
        public async void OnRemoveProductClicked(MouseEventArgs args)
        {
            try
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Text", _localize["Do you really want to remove this product ?"].Value);

                var formModal = _modalService.Show<ConfirmationComponent>(_localize["Remove product"], modalParameters);
                var result = await formModal.Result;
                if (result is not null)
                {
                    if (!result.Cancelled)
                    {
                        if (result.Data?.ToString() == ConfirmationComponent.ModalResult.OKResult.ToString())
                        {
                            // Removal is keyed by UniqueId. This method does not close the panel
                            // or clear the selection.
                            await _productService.RemoveProductAPI(_currentSelectedProductVM.UniqueId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _toastService.ShowError(_localize[$"An error has occured, error : {ex.Message}"]);
            }
        }

        /// <summary>
        /// Opens the firmware update modal for this product once the HANDLE_FIRMWARE_UPDATE feature
        /// is authorized.
        /// </summary>
        public async void OnUpdateFirmwareClicked(MouseEventArgs args)
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_FIRMWARE_UPDATE))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Products", new ProductDTO[] { (ProductDTO)_currentSelectedProductVM });

                var formModal = _modalService.Show<UpdateComponents.FirmwareUpdateComponent>(_localize["Update firmware"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Opens the modal that applies a reference configuration to this product, gated by its own
        /// license feature.
        /// </summary>
        public async void OnUpdateReferenceConfigurationClicked(MouseEventArgs args)
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_REFERENCE_CONFIGURATION_UPDATE))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Products", new ProductDTO[] { (ProductDTO)_currentSelectedProductVM });

                var formModal = _modalService.Show<UpdateComponents.ReferenceConfigurationUpdateComponent>(_localize["Apply reference configuration"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Opens the web server access settings modal for this product.
        /// </summary>
        public async void OnUpdateWebServerAccessSettingsClicked(MouseEventArgs args)
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_WEB_SERVER_UPDATE))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Products", new ProductDTO[] { (ProductDTO)_currentSelectedProductVM });

                var formModal = _modalService.Show<UpdateComponents.WebServerUpdateComponent>(_localize["Update web server access settings"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Opens the system settings modal for this product.
        /// </summary>
        public async void OnUpdateSystemSettingsClicked(MouseEventArgs args)
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_SYSTEM_UPDATE))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Products", new ProductDTO[] { (ProductDTO)_currentSelectedProductVM });

                var formModal = _modalService.Show<UpdateComponents.SystemUpdateComponent>(_localize["Update system settings"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Opens the factory reset modal. The modal receives the product and the handler only waits
        /// for it to close.
        /// </summary>
        public async void OnResetToFactorySettingsClicked(MouseEventArgs args)
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_RESET_TO_FACTORY_UPDATE))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Products", new ProductDTO[] { (ProductDTO)_currentSelectedProductVM });

                var formModal = _modalService.Show<UpdateComponents.ResetToFactoryUpdateComponent>(_localize["Reset to factory settings"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Opens the network interface settings modal for this product.
        /// </summary>
        public async void OnUpdateNetworkInterfaceSettingsClicked(MouseEventArgs args)
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_NETWORK_INTERFACE_UPDATE))
            {                
                var modalParameters = new ModalParameters();
                modalParameters.Add("Products", new ProductDTO[] { (ProductDTO)_currentSelectedProductVM });

                var formModal = _modalService.Show<UpdateComponents.NetworkInterfaceUpdateComponent>(_localize["Update network interface settings"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Opens the wireless element settings modal for this product.
        /// </summary>
        public async void OnUpdateWirelessElementSettingsClicked(MouseEventArgs args)
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_WIRELESS_ELEMENT_UPDATE))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Products", new ProductDTO[] { (ProductDTO)_currentSelectedProductVM });

                var formModal = _modalService.Show<UpdateComponents.WirelessElementUpdateComponent>(_localize["Update wireless element settings"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Opens the wireless interface settings modal for this product.
        /// </summary>
        public async void OnUpdateWirelessInterfaceSettingsClicked(MouseEventArgs args)
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_WIRELESS_INTERFACE_UPDATE))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Products", new ProductDTO[] { (ProductDTO)_currentSelectedProductVM });

                var formModal = _modalService.Show<UpdateComponents.WirelessInterfaceUpdateComponent>(_localize["Update wireless interface settings"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Opens the status settings modal, titled for telemetry settings.
        /// </summary>
        public async void OnUpdateStatusSettingsClicked(MouseEventArgs args)
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_STATUS_SETTING_UPDATE))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Products", new ProductDTO[] { (ProductDTO)_currentSelectedProductVM });

                var formModal = _modalService.Show<UpdateComponents.StatusSettingUpdateComponent>(_localize["Update telemetry settings"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }
        /// <summary>
        /// Roaming and syslog collection settings (below) are both gated by the same high volume
        /// data collection feature.
        /// </summary>
        private async void OnUpdateRoamingCollectionSettingsClicked()
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_HIGH_VOLUME_DATA_COLLECTION_SETTINGS_UPDATE))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Products", new ProductDTO[] { (ProductDTO)_currentSelectedProductVM });

                var formModal = _modalService.Show<UpdateComponents.RoamingCollectionUpdateComponent>(_localize["Update roaming data collection settings"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }
        /// <summary>
        /// Same license feature as the roaming collection handler, with a different modal.
        /// </summary>
        private async void OnUpdateSyslogCollectionSettingsClicked()
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_HIGH_VOLUME_DATA_COLLECTION_SETTINGS_UPDATE))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Products", new ProductDTO[] { (ProductDTO)_currentSelectedProductVM });

                var formModal = _modalService.Show<UpdateComponents.SyslogCollectionUpdateComponent>(_localize["Update syslog collection settings"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Unlike the other modals, the map modal receives a single ProductDTO under the key
        /// "Product", not an array under "Products".
        /// </summary>
        public async void OnAddProductPositionClicked(MouseEventArgs args)
        {            
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.ManageProductPosition))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Product", (ProductDTO)_currentSelectedProductVM);

                var formModal = _modalService.Show<MapComponents.MapModalComponent>(_localize[$"Click on the map to activate a valid position"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }
        /// <summary>
        /// Opens the LED tracking status modal for this product.
        /// </summary>
        private async void OnUpdateLedTrackingStatusClicked()
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_UPDATE_LED_TRACKING_STATUS_ACTION))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Products", new ProductDTO[] { (ProductDTO)_currentSelectedProductVM });

                var formModal = _modalService.Show<UpdateLedTrackingStatusActionComponent>(_localize[$"Update led tracking status"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Opens the ping test modal. It shares its license feature with the quick ping button,
        /// OnPingClicked.
        /// </summary>
        private async void OnRunPingTestClicked()
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_RUN_PING_TEST_DATA_ACTION))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Products", new ProductDTO[] { (ProductDTO)_currentSelectedProductVM });

                var formModal = _modalService.Show<RunPingTestActionComponent>(_localize[$"Run ping test"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Opens the bandwidth test modal for this product.
        /// </summary>
        private async void OnRunBandwidthTestClicked()
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.HANDLE_RUN_BANDWIDTH_TEST_DATA_ACTION))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Products", new ProductDTO[] { (ProductDTO)_currentSelectedProductVM });

                var formModal = _modalService.Show<RunBandwidthTestActionComponent>(_localize[$"Run bandwidth (iPerf) test"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Opens the modal that clears data stored for this product, gated by
        /// ClearProductStoredData.
        /// </summary>
        private async void OnClearProductStorageClicked()
        {
            if (_licensedFeatureManager.IsFeatureAuthorized(_currentSelectedProductVM.LicenseLevel, ELicensedFeature.ClearProductStoredData))
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("Products", new ProductDTO[] { (ProductDTO)_currentSelectedProductVM });

                var formModal = _modalService.Show<ClearStoredProductDataComponent>(_localize[$"Clear product storage"], modalParameters);
                await formModal.Result;
            }
            else
            {
                _toastService.ShowError(_localize[$"The product {_currentSelectedProductVM.UniqueId} is not licensed to perform this action !"]);
            }
        }

        /// <summary>
        /// Entry point for showing a product. The VM is always replaced and the wireless lists
        /// start loading without being awaited. The panel opens only when the DTO has a non-blank
        /// Id. Example: a DTO with Id "" still becomes the selection, but _isOpen is left
        /// unchanged.
        /// </summary>
        public async void Handle(ProductDetailRequestedWebAssemblySignal signal)
        {
            if (signal is not null)
            {
                _currentSelectedProductVM = new ProductVM(signal.SelectedProductDTO, _currentClientSettings);
                RefreshProductItemData();

                if (!string.IsNullOrWhiteSpace(signal.SelectedProductDTO.Id))
                {
                    this._isOpen = true;
                    // The explicit render is needed because this handler is called from the signal
                    // manager, not from a UI event.
                    StateHasChanged();
                }
            }
        }
        /// <summary>
        /// A server-side reference configuration change only reloads the wireless lists; the VM
        /// itself is not rebuilt.
        /// </summary>
        public void Handle(ReferenceConfigurationUpdatedServerSignal obj)
        {
            if (_currentSelectedProductVM is not null)
            {
                RefreshProductItemData();
            }
        }
        /// <summary>
        /// Clears the selection as well as hiding the panel, unlike OnCloseClicked, which only
        /// hides it.
        /// </summary>
        public void Handle(CloseProductDetailRequestedWebAssemblySignal obj)
        {
            this._isOpen = false;
            this._currentSelectedProductVM = null;
            StateHasChanged();
        }

        /// <summary>
        /// The signal payload is not inspected, so any product update triggers a re-fetch of
        /// whichever product is selected.
        /// </summary>
        public async void Handle(ProductUpdatedWebAssemblySignal obj)
        {
            await RefreshSelectProductDataAsync();
        }

        /// <summary>
        /// Same re-fetch as a product update, since group membership changes can alter the selected
        /// product's data.
        /// </summary>
        public async void Handle(GroupProductAssociationUpdatedWebAssemblySignal obj)
        {
            await RefreshSelectProductDataAsync();
        }

        /// <summary>
        /// Reloads the client settings and pushes them into the existing VM instead of rebuilding
        /// it. Later VMs get them through _currentClientSettings.
        /// </summary>
        public async void Handle(ClientSettingUpdatedWebAssemblySignal obj)
        {
            _currentClientSettings = await _clientSettingService.GetCurrentItemAsync();
            if (_currentSelectedProductVM != null)
            {
                _currentSelectedProductVM.SetClientSettingDTO(_currentClientSettings);
            }
            StateHasChanged();
        }

        /// <summary>
        /// Opens the router's web interface in a new tab. An empty address shows an error toast.
        /// Otherwise the button is disabled while a JavaScript probe tests plain HTTP reachability.
        /// A reachable address opens over http, and any other probe result opens over https.
        /// Example: a probe result of false opens the https form of the same address.
        /// </summary>
        private async Task OnWebServerButtonClicked(string ipAddress)
        {
            try
            {
                if (String.IsNullOrEmpty(ipAddress))
                {
                    _toastService.ShowError(_localize["Failed to access to the router web server because no default IP address is defined for this router."]);
                }
                else
                {
                    _isWebServerButtonDisabled = true;
                    // Renders immediately so the button appears disabled during the probe.
                    this.StateHasChanged();

                    var isHttpWebServerReachable = await _jsRuntime.InvokeAsync<bool>("IsHttpWebServerReachable", ipAddress);

                    if (isHttpWebServerReachable)
                    {
                        await _jsRuntime.InvokeVoidAsync("OpenInNewTab", $"http://{ipAddress}");
                    }
                    else
                    {
                        await _jsRuntime.InvokeVoidAsync("OpenInNewTab", $"https://{ipAddress}");
                    }
                }
            }
            catch (Exception)
            {
                // Any interop failure, from the probe or from opening the tab, is reported with
                // the address appended to the localized message.
                _toastService.ShowError(_localize["Failed to access router address"].Value + " : " + ipAddress);
            }
            finally
            {
                // Runs on every path, including the empty-address branch, so the button is always
                // enabled again afterwards.
                _isWebServerButtonDisabled = false;
                this.StateHasChanged();
            }
        }
    }
}
