/*
 * Runs a modal dialog that activates a license from a code the user enters. OnInitialized creates
 * the empty request object before the first render. OnActivateClickedAsync checks the code, calls
 * the license service and reports the outcome through toasts. It closes the modal only when the
 * server reports the license as created.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.LicenseServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Blazored.Modal;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.LicenseComponents;

public partial class AwsLicenseActivationComponent : ComponentBase
{
    [CascadingParameter]
    BlazoredModalInstance _blazoredModalInstance { get; set; }
    [Inject]
    IStringLocalizer<AwsLicenseActivationComponent> _localize { get; set; }
    [Inject]
    LicenseService _licenseService { get; set; }
    [Inject]
    IToastService _toastService { get; set; }

    ActivateLicenseRequestDTO _activateLicenseRequestDTO;
    /// <summary>
    /// True only while the activation request is awaited. It is set and rendered before the call,
    /// then cleared as soon as the response arrives, before the result is inspected.
    /// </summary>
    bool _isActivationInProgress = false;

    protected override void OnInitialized()
    {
        _activateLicenseRequestDTO = new ActivateLicenseRequestDTO();
        base.OnInitialized();
    }

    async Task OnActivateClickedAsync()
    {
        if (!String.IsNullOrEmpty(_activateLicenseRequestDTO.Code))
        {
            _isActivationInProgress = true;
            StateHasChanged();
            CreateOperationResponseDTO createOperationResponseDTO = await _licenseService.ActivateLicenseAPI(_activateLicenseRequestDTO.Code);
            _isActivationInProgress = false;
            // A null response is reported as no reply from the server. A response with IsCreated
            // false puts the server's ErrorMessage into the toast text.
            if (createOperationResponseDTO is not null)
            {
                if (createOperationResponseDTO.IsCreated)
                {
                    _toastService.ShowSuccess(_localize["A new license has been activated."]);
                    // On failure the modal stays open, so the user can correct the code and try
                    // again.
                    await _blazoredModalInstance.CloseAsync();
                }
                else
                    _toastService.ShowError(_localize["Failed to activate license, error : " + createOperationResponseDTO.ErrorMessage]);
            }
            else
                _toastService.ShowError(_localize["No response from server"]);
        }
        else
            _toastService.ShowError(_localize["A license code must be specified"]);
    }
}
