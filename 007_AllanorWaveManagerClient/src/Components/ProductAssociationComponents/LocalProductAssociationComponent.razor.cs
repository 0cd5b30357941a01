/*
 * Blazor code-behind for finding network products over a local scan or a remote IPv4 range,
 * listing them as selectable rows, editing their server connection settings in modals and sending
 * an association request for the chosen ones. The IP input components report errors through two
 * callbacks that enable or disable the search button. OnSearchClicked validates the request,
 * empties the row list, asks DiscoveryService for products and rebuilds one view model per
 * distinct Id. OnAssociateSerialNumbersClicked shows confirmations and either opens an
 * interface-update modal (rescanning when it is cancelled) or runs AssociateSelectedProducts,
 * which posts the rows and writes each reply back by serial number. The row list in
 * _productAssociationUpdateVM and _discoveryRequestDTO are shared by every step, and
 * OnDiscoveryModeChanged resets both.
 */
using Allanor.WaveManager.Client.Components.LocalNetworkInterfaceUpdateComponents;
using Allanor.WaveManager.Client.Components.ProductAssociationComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.Tools;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Net;
using static Allanor.WaveManager.Client.Components.ProductAssociationComponents.ViewModels.ProductAssociationUpdateVM;
 

namespace Allanor.WaveManager.Client.Components.ProductAssociationComponents
{
    public partial class LocalProductAssociationComponent: BaseProductAssociationComponent
    {
        /// <summary>
        /// Request bound to the form: its mode picks the validation and confirmation branches, and
        /// its IP range is sent as-is to the discovery call.
        /// </summary>
        private DiscoveryRequestDTO _discoveryRequestDTO = new DiscoveryRequestDTO();
        /// <summary>
        /// Component-wide "select all" flag; it is not recomputed from the rows, only toggled or
        /// set after a search.
        /// </summary>
        private bool _isAllSelected = false;
        private bool _isProductDiscoveryOperationInProgess = false;

        #region Product Association Components

        /// <summary>
        /// Last error state reported by each IP input; the search button stays disabled while
        /// either one is true.
        /// </summary>
        private bool _doesStartHasError = false;
        private bool _doesEndHasError = false;

        // Référence vers le composant IPv4AddressInputComponent pour Start IP Address
        private IPv4AddressInputComponent _startIPAddressComponent = default!;

        // Référence vers le composant IPv4AddressInputComponent pour End IP Address
        private IPv4AddressInputComponent _endIPAddressComponent = default!;

        [Inject]
        private IStringLocalizer<LocalProductAssociationComponent> _localize { get; set; } = default!;

        [Inject]
        private DiscoveryService _discoveryService { get; set; } = default!;

        [Inject]
        private IModalService _modalService { get; set; } = default!;

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;


        /// <summary>
        /// Driven only by UpdateSearchButtonState from the two error flags above.
        /// </summary>
        bool _isSearchButtonDisabled { get; set; }  = false;


        /// <summary>
        /// Any mode other than Local counts as remote, so the IP range is validated only outside
        /// Local mode.
        /// </summary>
        bool _isRemoteDiscoveryEnabled => _discoveryRequestDTO.DiscoveryMode != EDiscoveryMode.Local;


        #endregion Product Association Components

        #region Methods

        /// <summary>
        /// Copies the toggled flag onto every row, overwriting individual checkbox choices.
        /// Example: flag true, user unchecks one row, click gives false and every row becomes
        /// unselected.
        /// </summary>
        private void OnSelectAllClicked()
        {
            _isAllSelected = !_isAllSelected; // Inverse l'état

            if(_productAssociationUpdateVM.ProductAssociationVMs.Any())
            {
                foreach (var productAssociationVM in _productAssociationUpdateVM.ProductAssociationVMs)
                {
                    productAssociationVM.IsSelected = _isAllSelected;
                }
            }
            StateHasChanged(); // Met à jour l'affichage
        }

        /// <summary>
        /// Each side records its own error before recomputing, so fixing the start address while
        /// the end is still invalid leaves the search disabled.
        /// </summary>
        private void OnStartErrorChanged(bool hasError)
        {
            _doesStartHasError = hasError;
            UpdateSearchButtonState();
        }

        private void OnEndErrorChanged(bool hasError)
        {
            _doesEndHasError = hasError;
            UpdateSearchButtonState();
        }

        private void UpdateSearchButtonState()
        {
            // Disabled if either input reports an error; both must be clear to search.
            _isSearchButtonDisabled = _doesStartHasError || _doesEndHasError;
            StateHasChanged();
        }

        #endregion Product Association Components

        #region Product Discovery Operations

        public override Type GetAssociationComponentType()
        {
            return typeof(LocalProductAssociationComponent);
        }

        /// <summary>
        /// Rebuilds the error list from scratch on each call; OnSearchClicked proceeds only when it
        /// ends up empty. In Local mode nothing is added, so the search always continues.
        /// </summary>
        public void CheckAssociationParametersValidity()
        {
            _currentAssociationErrors.Clear();
            if (_isRemoteDiscoveryEnabled)
            {
                // Validation Local Ip Address
                if (!IPAddressValidityChecker.IsIPv4AddressValid(_discoveryRequestDTO.StartIPAddress))
                {
                    _currentAssociationErrors.Add(_localize["You must specify a valid starting IPv4 address"]);
                }
                // Validation Local Broker Port
                if (!IPAddressValidityChecker.IsIPv4AddressValid(_discoveryRequestDTO.EndIPAddress))
                {
                    _currentAssociationErrors.Add(_localize["You must specify a valid ending IPv4 address"]);
                }
            }
        }

        /// <summary>
        /// This is async void, so exceptions from the discovery call are caught here and shown as a
        /// toast, and the in-progress flag is cleared in every case. Validation errors stop the search before
        /// the list is cleared.
        /// </summary>
        public async void OnSearchClicked(MouseEventArgs args)
        {
            // Validation runs before anything else, so invalid input leaves the current rows
            // untouched.
            CheckAssociationParametersValidity();

            if (!_currentAssociationErrors.Any())
            {
                // Set discovery in progress
                _isProductDiscoveryOperationInProgess = true;
                StateHasChanged();
                try
                {

                // Rows are cleared before the call, so if discovery throws, the list stays empty
                // and only the toast reports it.
                if (_productAssociationUpdateVM.ProductAssociationVMs.Any())
                {
                    _productAssociationUpdateVM.ProductAssociationVMs.Clear();
                }

                var discoveredProducts = await _discoveryService.GetDiscoveredProductsAPI(_discoveryRequestDTO);
              

                // Duplicate Ids in the reply are skipped, keeping the first one; the serial number
                // is trimmed and stays null when the reply has none.
                foreach (var discoveredProduct in discoveredProducts)
               {
                    var serialNumber = discoveredProduct.SerialNumber?.Trim();
                    // Ajout des produits découverts à la liste d'association
                    if (!_productAssociationUpdateVM.ProductAssociationVMs.Any(p => p.Id == discoveredProduct.Id))
                    {
                       
                        // Each new row starts selected; HtmlStatus is a span coloured with the
                        // success colour for Ok and the error colour for any other status,
                        // wrapping the status description text.
                        _productAssociationUpdateVM.ProductAssociationVMs.Add(new ProductAssociationVM
                        {
                            SerialNumber = serialNumber,
                            IsSelected = true, // Default to checked
                            Code = discoveredProduct.Code,
                            Id = discoveredProduct.Id,
                            IPAddress = discoveredProduct.IPAddress,
                            ListeningInterfaceIPAddress = discoveredProduct.ListeningInterfaceIPAddress,
                            ListeningInterfaceName = discoveredProduct.ListeningInterfaceName,
                            BrokerPort = discoveredProduct.BrokerPort,
                            FileTransferPort = discoveredProduct.FileTransferPort,
                            FirmwareName = discoveredProduct.FirmwareName,
                            IsDhcpEnabled = discoveredProduct.IsDhcpEnabled,
                            MACAddress = discoveredProduct.MACAddress,
                            Description = discoveredProduct.Description,
                            HtmlStatus = $"<span style='color: {(discoveredProduct.Status == EDiscoveredProductStatus.Ok ? PRODUCT_ASSOCIATION_SUCCESS_COLOR : PRODUCT_ASSOCIATION_ERROR_COLOR)};'>{discoveredProduct.Status.GetDescription()}</span>",
                            Status = discoveredProduct.Status
                        });
                    }
                }
                _isProductDiscoveryOperationInProgess = false;
                

                // Matches the header checkbox to the rows, which all start selected; with zero
                // results the flag keeps its previous value.
                if (_productAssociationUpdateVM.ProductAssociationVMs.Any())
                {
                    _isAllSelected = true;
                }
                StateHasChanged();
                }
                catch (Exception ex)
                {
                    // The exception message is part of the localizer key, so the displayed text is
                    // that concatenated key when no resource matches it.
                    _toastService.ShowError(_localize["An error has occured, error "+ex.Message]);
                }
                finally
                {
                    // Runs after success or failure, so the progress indicator is always cleared.
                    _isProductDiscoveryOperationInProgess = false;
                    StateHasChanged();
                }
            }
        }
        /// <summary>
        /// Only checked rows go to the multi-edit modal; with none checked it just re-renders.
        /// </summary>
        private async void OnEditServerSettingsClicked()
        {
            var selectedProducts = _productAssociationUpdateVM.ProductAssociationVMs.Where(p => p.IsSelected).ToList();
            if (selectedProducts.Any())
            {
                await UpdateMultipleProductServerSettings(selectedProducts);
            }

            StateHasChanged();
        }

        /// <summary>
        /// Edits a clone so cancelling the modal leaves the listed row unchanged; a confirmed
        /// result replaces the row matched on both SerialNumber and MACAddress.
        /// </summary>
        private async Task UpdateSingleProductServerSettings(ProductAssociationVM productAssociationVM)
        {

            var productUpdateCopy = productAssociationVM.Clone();

            var modelParameter = new ModalParameters();
            modelParameter.Add("Product", productUpdateCopy);
            modelParameter.Add("IPAddressLabel", _localize["Mqtt IP Address"].Value);
            modelParameter.Add("BrokerPortLabel", _localize["Mqtt Port"].Value);
            modelParameter.Add("FileTransferPortLabel", _localize["File Transfer Port"].Value);
            modelParameter.Add("IsModal", true);

            var popup = await _modalService.Show<IPv4AddressBrokerPortInputComponent>(_localize["WaveManager Server Parameters"].Value, modelParameter).Result;


            if (popup.Cancelled == false)
            {
                // Data that is not a ProductAssociationVM becomes null and leads to the error
                // toast; a valid result with no matching row changes nothing and shows no toast.
                var updatedProduct = popup.Data as ProductAssociationVM;

                if (updatedProduct != null)
                {
                    int index = _productAssociationUpdateVM.ProductAssociationVMs.FindIndex(p => p.SerialNumber == updatedProduct.SerialNumber && p.MACAddress == updatedProduct.MACAddress);

                    if (index != -1)
                    {
                        _productAssociationUpdateVM.ProductAssociationVMs[index] = updatedProduct;
                        StateHasChanged();
                        _toastService.ShowSuccess(_localize["WaveManager server connection parameters are modified for IP address : "+updatedProduct.IPAddress]);
                    }
                }
                else
                {
                    // Optionnel : message d'erreur si conversion échoue
                    _toastService.ShowError(_localize["Editing error for IP address : "+productAssociationVM.IPAddress]);
                }

            }
        }

        private async Task UpdateMultipleProductServerSettings(List<ProductAssociationVM> selectedProducts)
        {
            // Clones are passed so modal edits reach the list only through the replacement loop
            // after confirmation.
            var clonedProducts = selectedProducts.Select(p => p.Clone()).ToList();


            var modelParameter = new ModalParameters();
            modelParameter.Add("Products", clonedProducts);
            modelParameter.Add("IPAddressLabel", _localize["Mqtt IP Address"].Value);
            modelParameter.Add("BrokerPortLabel", _localize["Mqtt Port"].Value);
            modelParameter.Add("FileTransferPortLabel", _localize["File Transfer Port"].Value);
            modelParameter.Add("IsModal", true);

            var popup = await _modalService.Show<IPv4AddressBrokerPortInputComponent>(_localize["WaveManager Server Parameters"].Value, modelParameter).Result;


            if (popup.Cancelled == false)
            {
                var updatedProducts = popup.Data as List<ProductAssociationVM>;

                if (updatedProducts != null)
                {
                    // Each returned product replaces the first row with the same SerialNumber and
                    // MACAddress; products without a match are ignored, and one success toast
                    // covers the whole batch.
                    foreach (var updatedProduct in updatedProducts)
                    {
                        int index = _productAssociationUpdateVM.ProductAssociationVMs.FindIndex(p => p.SerialNumber == updatedProduct.SerialNumber && p.MACAddress == updatedProduct.MACAddress);

                        if (index != -1)
                        {
                            _productAssociationUpdateVM.ProductAssociationVMs[index] = updatedProduct;
                        }
                    }
                    StateHasChanged();
                    _toastService.ShowSuccess(_localize["WaveManager server connection parameters are modified for the selected routers."]);


                }
                else
                {
                    // Optionnel : message d'erreur si conversion échoue
                    _toastService.ShowError(_localize["Editing error for the selected routers."]);
                }

            }
            
        }

        private async Task<bool> ShowConfirmationModal(string message)
        {
            var emergencyModelParameter = new ModalParameters();
            emergencyModelParameter.Add("Text", message);

            var popup = await _modalService.Show<ConfirmationComponent>(_localize[""], emergencyModelParameter, new ModalOptions { Size = ModalSize.Automatic }).Result;

            // True only when a result exists, was not cancelled and its Data text equals
            // "OKResult"; closing the dialog any other way counts as declined.
            return popup != null && !popup.Cancelled && popup.Data?.ToString() == "OKResult";
        }




        private async Task AssociateSelectedProducts()
        {
            // Proceeds only if at least one checked row has Ok status; otherwise only a warning is
            // shown and no request is sent.
            if (_productAssociationUpdateVM.ProductAssociationVMs.Any(p => p.IsSelected && p.Status == EDiscoveredProductStatus.Ok))
            {
                try
                {
                    // Set association in progress
                    _isProductAssociationOperationInProgess = true;



                    // Set status to In Progress
                    _productAssociationUpdateVM.ProductAssociationVMs.ForEach(item =>
                    {


                        // Checked Ok rows get "Not Supported" when the firmware name contains
                        // "Emergency", otherwise "In Progress"; all other rows keep their current
                        // StateDetails.
                        item.StateDetails = (item.IsSelected && item.Status == EDiscoveredProductStatus.Ok) ? (item.FirmwareName.Contains("Emergency") ? "Not Supported" : "In Progress") : item.StateDetails;
                    });

                    StateHasChanged();


                    // Deferred query of checked, non-Emergency rows; it is enumerated once by Any
                    // and again by Select when building the request.
                    var selectedProductsToAssociate = _productAssociationUpdateVM.ProductAssociationVMs.Where(p => p.IsSelected && !p.FirmwareName.Contains("Emergency"));

                    if (selectedProductsToAssociate != null && selectedProductsToAssociate.Any())
                    {
                        // Only identity and addressing fields are sent; descriptive fields such as
                        // FirmwareName or MACAddress are not copied into the DTO.
                        var associationResponse = await _productService.AssociateDiscoveredProductsAPI(
                        selectedProductsToAssociate
                        .Select(p => new DiscoveredProductDTO
                        {
                           
                            Id = p.Id,
                            Code = p.Code,
                            IPAddress = p.IPAddress,
                            SerialNumber = p.SerialNumber,
                            ListeningInterfaceIPAddress = p.ListeningInterfaceIPAddress,
                            ListeningInterfaceName = p.ListeningInterfaceName,
                            BrokerPort = p.BrokerPort,
                            FileTransferPort = p.FileTransferPort
                        }
                        ).ToList());
                        
                            if (associationResponse != null)
                        {
                                associationResponse.Responses.ToList().ForEach(response =>
                                {
                                    // Replies are matched back to rows by serial number only,
                                    // taking the first match; replies with no matching row are
                                    // dropped.
                                    var product = _productAssociationUpdateVM.ProductAssociationVMs.FirstOrDefault(p => p.SerialNumber == response.SerialNumber);

                                    if (product != null)
                                    {
                                        // Associated maps to the success colour, PreAssociated to
                                        // the warning colour, and every other status to the error
                                        // colour with the server message.
                                        if (response.AssociationStatus == EProductAssociationStatus.Associated)
                                        {
                                            product.StateDetails = "The product is well associated";
                                            product.StateColor = PRODUCT_ASSOCIATION_SUCCESS_COLOR;
                                        }
                                        else if (response.AssociationStatus == EProductAssociationStatus.PreAssociated)
                                        {
                                            product.StateDetails = "The product is pre-associated";
                                            product.StateColor = PRODUCT_ASSOCIATION_WARNING_COLOR;
                                        }
                                        else
                                        {
                                            // The server message is HTML-encoded before display,
                                            // so for example "<b>" appears as "&lt;b&gt;".
                                            product.StateDetails = WebUtility.HtmlEncode(response.ErrorMessage);
                                            product.StateColor = PRODUCT_ASSOCIATION_ERROR_COLOR;
                                        }
                                    }
                                });
                        }
                        else
                        {
                            // With no reply object, every checked row gets the localized failure
                            // text and keeps its previous StateColor.
                            _productAssociationUpdateVM.ProductAssociationVMs.ForEach(productUpdateVM =>
                            {
                                if (productUpdateVM.IsSelected)
                                {
                                    productUpdateVM.StateDetails = _localize["Cannot send the product association request to the server..."].Value;
                                }
                            });
                        }
                        StateHasChanged();
                    }

                }
                catch (Exception ex)
                {
                    _toastService.ShowError(_localize["An error has occured, error "+ex.Message]);
                }
                finally
                {
                    // Reset association in progress
                    _isProductAssociationOperationInProgess = false;
                    StateHasChanged();
                }
            }
            else
            {
                _toastService.ShowWarning(_localize["Please select at least one reachable router serial number"]);
            }
        }

        /// <summary>
        /// Collects checked rows whose discovery status is not Ok; their presence in Local mode
        /// routes to the IP-change flow instead of a plain association confirmation.
        /// </summary>
        public override async void OnAssociateSerialNumbersClicked()
        {
            // Check if user wants to associate pending status products
            var productsWithIssues = _productAssociationUpdateVM.ProductAssociationVMs
                .Where(p => (p.IsSelected) && (p.Status != EDiscoveredProductStatus.Ok)).ToList();


            // Local mode 
            if (_discoveryRequestDTO.DiscoveryMode == EDiscoveryMode.Local && productsWithIssues.Any())
            {
                // Accepting opens the interface-update modal for the problem rows; declining falls
                // through to the second confirmation, which offers association of the reachable
                // rows instead.
                if (await ShowConfirmationModal($"<span style='color: red;'>{_localize["Routers that are unreachable or have a conflicting IP address can't be associated"].Value}.</span><br>{_localize["You need to change their IP address. Would you like to continue"].Value} ?</span>"))
                {
                    var interfaceIPModelParameter = new ModalParameters();
                    interfaceIPModelParameter.Add(nameof(LocalNetworkInterfaceUpdateComponent.ProductAssociationVMs), productsWithIssues);

                    var popup = await _modalService.Show<LocalNetworkInterfaceUpdateComponent>(_localize["Update IPv4 Address"], interfaceIPModelParameter, new ModalOptions { Size = ModalSize.Automatic }).Result;
                    // Only a cancelled modal triggers a reset and rescan; a confirmed close runs
                    // no further step here.
                    if (popup.Cancelled == true)
                    {
                        OnModalClosed();
                    }
                }
                else if (await ShowConfirmationModal($"<span style='color: red;'>{_localize["Only Reachable routers are supported."].Value}</span><br>{_localize["Some selected routers may be temporarily disconnected during association. Would you like to continue"].Value} ?"))
                {

                    await AssociateSelectedProducts();
                }

            }
            else
            {
                // Remote Mode or local mode when all products are reachable
                string emergencyWarning = _productAssociationUpdateVM.ProductAssociationVMs.Any(p => p.FirmwareName.Contains("Emergency") && p.IsSelected) ?
                        $"<span style='color: red;'>{_localize["WaveOs Emergency upgrade models will not be associated"].Value}.</span><br>" :
                        "";

                if (await ShowConfirmationModal(emergencyWarning + _localize["Some selected routers may be temporarily disconnected during association. Would you like to continue"].Value+" ?"))
                {
                    await AssociateSelectedProducts();
                }
            }
        }


        /// <summary>
        /// Drops the current rows, then starts a new search with the same request; OnSearchClicked
        /// is async void, so this method returns before the rescan finishes.
        /// </summary>
        private void OnModalClosed()
        {
            Console.WriteLine("La modale a été fermée.");
            _productAssociationUpdateVM.ProductAssociationVMs.Clear();
            StateHasChanged();
            OnSearchClicked(new MouseEventArgs());
        }


        #endregion Product Discovery Operations


        /// <summary>
        /// Resets rows, errors, IP range, input error messages and selection whenever the mode
        /// changes. Both IP input references must already be bound by the markup, since
        /// ClearErrorMessage is called on them directly.
        /// </summary>
        public void OnDiscoveryModeChanged(ChangeEventArgs e)
        {
            _productAssociationUpdateVM.ProductAssociationVMs.Clear();
            _currentAssociationErrors.Clear();
            _discoveryRequestDTO.StartIPAddress = "";
            _discoveryRequestDTO.EndIPAddress = "";
            _startIPAddressComponent.ClearErrorMessage();
            _endIPAddressComponent.ClearErrorMessage();
            _doesStartHasError = false;
            _doesEndHasError = false;
            // Runs after both error flags are cleared, so the search button is re-enabled for the
            // new mode.
            UpdateSearchButtonState();

            _isAllSelected = false;
            StateHasChanged();
        }
    }
}
