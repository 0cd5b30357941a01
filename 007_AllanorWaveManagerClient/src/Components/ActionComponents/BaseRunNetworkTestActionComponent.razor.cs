/*
 * Drives a network test between two selected products in a Blazor component whose concrete
 * subclasses supply the descriptions, the export file name and the extra test parameters with
 * their validation. Initialization takes the first selected product as source and the second, if
 * present, as destination, and loads each one's interface IPv4 addresses. Submitting checks the
 * form, the products' online state and the parameters, then runs the shared action flow. Results
 * come back through HandleNetworkTestResult and can be swapped away or exported as a text file.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.DTO.Actions;
using Allanor.WaveManager.Shared.DTO.Status;
using Allanor.WaveManager.Shared.Tools;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

using System.Text;

namespace Allanor.WaveManager.Client.Components.ActionComponents
{
    public abstract partial class BaseRunNetworkTestActionComponent : BaseActionComponent
    {
        [Inject] private NetworkInterfaceService _networkInterfaceService { get; set; }
        [Inject] IJSRuntime _jsRuntime { get; set; }
        [Inject] private IStringLocalizer<BaseRunNetworkTestActionComponent> _localize { get; set; }

        /// <summary>
        /// Source and destination stay null-free only when at least two products are selected; with
        /// one product the destination is null and swapping stays disabled.
        /// </summary>
        protected ViewModels.ProductActionVM _sourceProductActionVM;
        protected ViewModels.ProductActionVM _destinationProductActionVM;
        private bool _canSwap = false;
        protected string _destinationIPAddress = string.Empty;

        protected string _networkTestResult = string.Empty;

        /// <summary>
        /// Per-product candidate addresses; these are filled only during initialization and only
        /// when a destination exists, and swapping exchanges the list references rather than
        /// copying entries.
        /// </summary>
        private List<string> _sourceNetworkInterfaceIPAdresses = new List<string>();
        private List<string> _destinationNetworkInterfaceIPAdresses = new List<string>();

        protected abstract string GetSourceDescription();
        protected abstract string GetDestinationDescription();

        protected abstract string GetExportFileName();

        protected override async Task OnInitializedAsync()
        {
            base.OnInitializedAsync();

            _sourceProductActionVM = _productActionVMs.First();
            // With products [A, B, C], A becomes source and B destination; any further product is
            // not used as either.
            _destinationProductActionVM = _productActionVMs.Count() > 1 ? _productActionVMs.ElementAt(1) : null;
            _canSwap = _destinationProductActionVM is not null;

            // The destination address starts as the destination product's own address and is the
            // value validated on submit.
            _destinationIPAddress = _destinationProductActionVM?.IPAddress ?? string.Empty;

            _networkTestResult = string.Empty;

            if (_canSwap)
            {
                var sourceHardwareProductNetworkInterfaces = await _networkInterfaceService.GetFilteredProductItemsAPI(_sourceProductActionVM.ProductId);
                // Each interface contributes the first address in its current status, or an empty
                // string when any link in that chain is missing.
                var sourceIpAdresses = sourceHardwareProductNetworkInterfaces.Select(ni => ni.CurrentStatus?.IPv4Addresses?.FirstOrDefault()?.IPv4Address ?? string.Empty).ToList();
                // Duplicates collapse first, so several interfaces sharing one address yield a
                // single entry, and entries failing the IPv4 check are then dropped.
                sourceIpAdresses = sourceIpAdresses.Distinct().ToList();
                sourceIpAdresses.RemoveAll(ipa => !IPAddressValidityChecker.IsIPv4AddressValid(ipa));

                _sourceNetworkInterfaceIPAdresses.AddRange(sourceIpAdresses);

                var destinationHardwareProductNetworkInterfaces = await _networkInterfaceService.GetFilteredProductItemsAPI(_destinationProductActionVM.ProductId);
                var destinationIpAdresses = destinationHardwareProductNetworkInterfaces.Select(ni => ni.CurrentStatus?.IPv4Addresses?.FirstOrDefault()?.IPv4Address ?? string.Empty).ToList();
                destinationIpAdresses = destinationIpAdresses.Distinct().ToList();
                destinationIpAdresses.RemoveAll(ipa => !IPAddressValidityChecker.IsIPv4AddressValid(ipa));

                _destinationNetworkInterfaceIPAdresses.AddRange(destinationIpAdresses);
            }
        }

        protected override async Task HandleActionSubmit()
        {
            if (_editContext.Validate())
            {
                // Every selected product, not just the two in the test, must be online before
                // anything is sent.
                if (_productActionVMs.Any(p => p.State != Shared.Enums.EProductState.Online))
                {
                    _toastService.ShowWarning(_localize["Please select only online products"]);
                    return;
                }

                // The destination address is checked before the subclass parameters, so one
                // warning covers both failures.
                if (!IPAddressValidityChecker.IsIPv4AddressValid(_destinationIPAddress) || !AreAdvancedTestPArametersValid())
                {
                    _toastService.ShowWarning(_localize["Please specify a valid test parameters"]);
                    return;
                }

                await StartActionsAsync();
            }
        }

        public override async Task StartActionsAsync()
        {
            // The previous result is cleared and the progress flag is set with a re-render before
            // sending, so the view shows the running state until the requests finish.
            _networkTestResult = string.Empty;

            _isInProgress = true;
            StateHasChanged();

            await SendActionRequests();

            _isInProgress = false;
            StateHasChanged();
        }

        protected void HandleNetworkTestResult(TestActionResultDTO result)
        {
            // A finished test shows its data; otherwise the error message is shown in the same
            // place.
            _networkTestResult = result.IsDone ? result.Data : result.ErrorMessage;
            StateHasChanged();
        }

        private void SwapProducts()
        {
            if (_canSwap)
            {
                var tempProduct = _sourceProductActionVM;
                _sourceProductActionVM = _destinationProductActionVM;
                _destinationProductActionVM = tempProduct;


                var tempSourceInterfaces = _sourceNetworkInterfaceIPAdresses;
                _sourceNetworkInterfaceIPAdresses = _destinationNetworkInterfaceIPAdresses;
                _destinationNetworkInterfaceIPAdresses = tempSourceInterfaces;
                // After swapping, the destination address is reset to the new destination
                // product's address, dropping any manually entered value.
                _destinationIPAddress = _destinationProductActionVM?.IPAddress ?? string.Empty;

                // The old result described the opposite direction, so it is cleared.
                _networkTestResult = string.Empty;
            }
        }

        protected abstract bool AreAdvancedTestPArametersValid();

        protected abstract RenderFragment GetAdvancedTestParametersRenderFragment();

        private async Task ExportResultToFileAsync()
        {
            try
            {
                string fileName = GetExportFileName();

                // The result is encoded as UTF-8 and handed to a browser-side function with a .txt
                // name built from the subclass-provided file name.
                await _jsRuntime.InvokeVoidAsync("SaveFileUsingTypedContent",
                                                    $"{fileName}.txt",
                                                     Encoding.UTF8.GetBytes(_networkTestResult),
                                                    "text/plain;charset=utf-8");

            }
            catch (Exception e)
            {
                // Export failures only reach the console; the user gets no toast.
                Console.WriteLine($"Cannot export network test result, error: {e.Message}");
            }
        }
    }
}
