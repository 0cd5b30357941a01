/*
 * Blazor page where editors view, edit, save, reset and test the notification settings. The
 * current settings are fetched from the notification setting service, copied into a DTO and
 * wrapped in an EditContext that the form binds to. Edits raise a dirty flag, saving validates
 * before calling the update API, and reset asks for confirmation in a modal first. The page also
 * listens for NotificationSettingUpdated signals and reloads from the server when one arrives,
 * which discards unsaved edits and clears the dirty flag.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.DTO.Tools;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Pages;

[Authorize(Policy = "IsEditor")]
public partial class NotificationSettingPage : WMComponentBase, IListener<NotificationSettingUpdatedWebAssemblySignal>
{
    public const string PAGE_URL = "/Settings/Notifications";

    [Parameter]
    public EventCallback<NotificationSettingDTO> SaveNotificationSettingChanges { get; set; }

    [Inject] IStringLocalizer<NotificationSettingPage> _localize { get; set; }
    [Inject] IJSRuntime JSRuntime { get; set; }
    [Inject] IModalService _modalService { get; set; }
    [Inject] IToastService _toastService { get; set; }
    [Inject] NotificationSettingService _notificationSettingService { get; set; }

    EditContext _editContext;
    /// <summary>
    /// Set to true by OnSettingChanged and back to false on every reload.
    /// </summary>
    bool _isSettingUpdated = false;
    NotificationSettingDTO _currentNotificationSetting;
    bool _isConnectionTestInProgress = false;
    bool _isPasswordVisible = false;

    protected override async Task OnInitializedAsync()
    {
        await RefreshNotificationSettings();
    }

    /// <summary>
    /// Builds a fresh DTO and a new EditContext on each call, so validation messages and form
    /// bindings attach to the newly loaded copy rather than to the previous one.
    /// </summary>
    private async Task RefreshNotificationSettings()
    {
        var settingItem = await _notificationSettingService.GetCurrentItemAsync();
        _currentNotificationSetting = new NotificationSettingDTO(settingItem);
        _editContext = new(_currentNotificationSetting);
        _isSettingUpdated = false;
        StateHasChanged();
    }

    /// <summary>
    /// The progress flag is raised and the page rerendered before the await, so the UI can show
    /// that the test is running while the server checks the connection.
    /// </summary>
    private async void OnCheckSmtpConnectionClicked()
    {
        _isConnectionTestInProgress = true;
        StateHasChanged();
        SmtpConnectionStatusResponseDTO connectionStatusResponse = await _notificationSettingService.GetSmtpConnectionStatus();
        _isConnectionTestInProgress = false;
        StateHasChanged();
        // 220 and 250 are the SMTP "service ready" and "requested action completed" reply codes;
        // any other code is reported as an error together with the server's message.
        if (connectionStatusResponse.StatusCode == 220 || connectionStatusResponse.StatusCode == 250)
        {
            _toastService.ShowSuccess(connectionStatusResponse.Message ?? "");
        }
        else
        {
            _toastService.ShowError("Error : " + connectionStatusResponse.Message);
        }
    }

    private void OnChangePasswordVisibilityClicked()
    {
        _isPasswordVisible = !_isPasswordVisible;
    }

    private async Task OnSaveChangesClicked()
    {
        // Validate runs the validators registered on the EditContext against the DTO; if any
        // fails, nothing is sent.
        if (_editContext.Validate())
        {
            UpdateOperationResponseDTO updateOperationResponse = await _notificationSettingService.UpdateItemAPI(
                _currentNotificationSetting);

            // A successful save shows no toast; only a failed update or a missing response is
            // reported.
            if (updateOperationResponse != null)
            {
                if (!updateOperationResponse.IsUpdated)
                {
                    _toastService.ShowError(_localize["An error has occured, error : " + updateOperationResponse.ErrorMessage]);
                }
            }
            else
            {
                _toastService.ShowError(_localize["No response from server"]);
            }
        }
    }

    private async Task OnResetClicked()
    {
        var parameters = new ModalParameters();
        parameters.Add(nameof(ConfirmationComponent.Text), _localize["Do you really want to reset the notification settings ?"].Value);
        var result = await _modalService.Show<ConfirmationComponent>(_localize["Reset notification settings"], parameters).Result;
        // A null or cancelled result means the dialog was dismissed; the reset only proceeds when
        // the confirmation returns "OKResult".
        if (result != null && !result.Cancelled)
        {
            if (result.Data?.ToString() == "OKResult")
            {
                ResetOperationResponseDTO resetOperationResponse =
                    await _notificationSettingService.ResetItemAPI();
                if (resetOperationResponse != null)
                {
                    if (resetOperationResponse.IsReset)
                    {
                        _toastService.ShowSuccess(_localize["The notification settings have been reset successfully."]);
                    }
                    else
                    {
                        _toastService.ShowError(_localize["An error has occured, error : " + resetOperationResponse.ErrorMessage]);
                    }
                }
                else
                {
                    _toastService.ShowError(_localize["No response from server"]);
                }
            }
        }
    }

    private void OnSettingChanged()
    {
        _isSettingUpdated = true;
        StateHasChanged();
    }

    /// <summary>
    /// Called when another change to the notification settings is signalled; the reload replaces
    /// the form contents, including any edits that have not been saved.
    /// </summary>
    public async void Handle(NotificationSettingUpdatedWebAssemblySignal obj)
    {
        await RefreshNotificationSettings();
        StateHasChanged();
    }

}
