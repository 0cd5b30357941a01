/*
 * Edits the client preference settings: the current settings are loaded from the setting service
 * into a working object, marked as changed when the form reports an edit, saved back through the
 * update API, or reset after a confirmation dialog. A settings-updated signal reloads from the
 * server, which replaces the working object and clears the changed flag. Failures show localized
 * error toasts.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Text.Json;

namespace Allanor.WaveManager.Client.Components.SettingComponents;

public partial class ClientSettingComponent : WMComponentBase,
                                      Allanor.WaveManager.Shared.SignalR.IListener<ClientSettingUpdatedWebAssemblySignal>
{
    [Inject] private IStringLocalizer<ClientSettingComponent> _localize { get; set; } = null!;

    [Inject] private IModalService _modalService { get; set; } = null!;

    [Inject] private IToastService _toastService { get; set; } = null!;

    [Inject] private ClientSettingService _clientSettingService { get; set; } = null!;

    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;

    [Parameter] public EventCallback<ClientSettingDTO> SaveClientSettingChanges { get; set; }

    private ClientSettingDTO? _currentClientSetting;

    private bool _isSettingUpdated;

    protected override async Task OnInitializedAsync()
    {
        await RefreshClientSettings();
    }

    private async Task RefreshClientSettings()
    {
        // Runs at start-up and on every update signal, so the form always restarts from the
        // server's latest values.
        ClientSettingDTO? clientSetting = await _clientSettingService.GetCurrentItemAsync();

        // Replaces the working object, so any edits not yet saved are lost on refresh.
        _currentClientSetting = new(clientSetting);

        // The freshly loaded values match the server, so nothing counts as changed yet.
        _isSettingUpdated = false;

        // Needed when the refresh comes from the signal handler, which is not a UI event and so
        // does not trigger a render by itself.
        StateHasChanged();
    }

    private async Task OnSaveChangesClicked()
    {
        // The null-forgiving operator relies on the settings having been loaded during
        // initialization before the save button can be clicked.
        UpdateOperationResponseDTO? updateResult = await _clientSettingService.UpdateItemAPI(_currentClientSetting!);
        if(updateResult is null)
        {
            _toastService.ShowError(_localize["No response from server"]);
        }
        else
        {
            // If error ... Show error
            if(!updateResult.IsUpdated)
            {
                _toastService.ShowError(_localize["An error has occured, error : " + updateResult.ErrorMessage]);

                return;
            }
        }
    }

    private async Task OnResetClicked()
    {
        ModalParameters parameters = new();

        // The ConfirmationComponent dialog reads its prompt from the "Text" parameter.
        parameters.Add("Text", _localize["Do you really want to reset the preference settings ?"].Value);

        ModalResult result = await _modalService.Show<ConfirmationComponent>(_localize["Reset preference settings"], parameters).Result;

        if(result is { Cancelled: false })
        {
            // The reset only goes ahead when the dialog returns the "OKResult" string; a cancel or
            // any other data does nothing.
            if(result.Data?.ToString() == "OKResult")
            {
                // The working object is not reloaded here, so the form shows its previous values
                // until a refresh runs.
                ResetOperationResponseDTO? rebootResult = await _clientSettingService.ResetItemAPI();

                if(rebootResult is null)
                {
                    _toastService.ShowError(_localize["No response from server"]);
                }
                else
                {
                    // If error ... Show error
                    if(rebootResult.IsReset)
                    {
                        _toastService.ShowSuccess(_localize["The preference settings have been reset successfully."]);
                    }
                    else
                    {
                        _toastService.ShowError(_localize["An error has occured, error : " + rebootResult.ErrorMessage]);
                        return;
                    }
                }
            }
        }
    }

    private void OnSettingChanged()
    {
        // Marks the form as having unsaved edits, then re-renders so the view can react.
        _isSettingUpdated = true;
        StateHasChanged();
    }

    /// <summary>
    /// Called for each settings-updated signal; it is async void to match the void Handle method
    /// the listener implements.
    /// </summary>
    public async void Handle(ClientSettingUpdatedWebAssemblySignal obj)
    {
        await RefreshClientSettings();
    }
}
