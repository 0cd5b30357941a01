/*
 * Blazor page for editors that lists every dashboard setting as a DashboardSettingVM, opens a
 * creation dialog, and deletes all settings after a confirmation dialog. The list is loaded once
 * at initialisation and rebuilt whenever a DashboardSettingUpdatedWebAssemblySignal reaches
 * Handle. The create and reset handlers never touch the list themselves.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.DashboardSettingComponents;
using Allanor.WaveManager.Client.Components.DashboardSettingComponents.ViewModel;
using Allanor.WaveManager.Client.Services;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Settings;
using Microsoft.AspNetCore.Authorization;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Blazored.Toast.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Blazored.Modal;
using Blazored.Modal.Services;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.SignalR;

namespace Allanor.WaveManager.Client.Pages
{
    [Route(PAGE_URL)]
    [Authorize(Policy = "IsEditor")]

    public partial class DashboardSettingPage : WMComponentBase, IListener<DashboardSettingUpdatedWebAssemblySignal>
    {
        #region Constants
        public const string PAGE_URL = "/Settings/Dashboards";
        #endregion

        #region Fields
        /// <summary>
        /// Null until the first load completes. After that it holds one view model per setting
        /// returned by the service.
        /// </summary>
        private List<DashboardSettingVM?>? _dashboardSettingVMs;
        #endregion

        #region Services
        [Inject]
        IStringLocalizer<DashboardSettingPage> _localize { get; set; }
        [Inject]
        IToastService _toastService { get; set; }
        [Inject]
        IModalService _modalService { get; set; }
        [Inject]
        DashboardSettingService _dashboardSettingService { get; set; }
        #endregion
        #region Methods
        protected override async Task OnInitializedAsync()
        {
            await RefreshDashboardSettings();
        }
        private async Task RefreshDashboardSettings()
        {
            var configurationElements = await _dashboardSettingService.GetAllItemsAsync();
            // Replaces the whole list rather than merging, so any view model state from the
            // previous load is discarded.
            _dashboardSettingVMs = configurationElements.Select(x => new DashboardSettingVM(x)).ToList();

        }
        /// <summary>
        /// async void because it is an event handler. The dialog's result is awaited but not used,
        /// and the list is not reloaded here.
        /// </summary>
        private async void OnCreateClicked()
        {

            var result = await _modalService.Show<DashboardSettingCreationComponent>(_localize["Create a new dashboard setting"], new ModalParameters()).Result;
        }
        async void OnResetClicked()
        {
            var parameters = new ModalParameters();
            parameters.Add("Text", _localize["Do you really want to reset dashboard settings?"].Value);
            // Waits for the dialog to close. The deletion runs only when the dialog was not
            // cancelled and returned "OKResult".
            var result = await _modalService.Show<ConfirmationComponent>(_localize["Reset dashboard settings"], parameters).Result;
            if (result != null && result.Cancelled is false)
            {
                var message = result.Data?.ToString();
                if (message == "OKResult")
                {
                    // Asks the server to delete every dashboard setting. The reply carries one
                    // delete response per operation.
                    var response = await _dashboardSettingService.DeleteAllItemsAPI();
                    if (response != null)
                    {
                        // The outcome is judged from the first delete response alone; an empty
                        // response list means there was nothing to delete.
                        if (!response.DeleteOperationResponses.Any() || response.DeleteOperationResponses[0].IsDeleted)
                        {
                            _toastService.ShowSuccess(_localize["Dashboard settings have been reset successfully."]);
                        }
                        else
                        {
                            _toastService.ShowError(_localize["An error has occured, error : " + response.DeleteOperationResponses[0].ErrorMessage]);
                        }
                    }
                    else
                    {
                        _toastService.ShowError(_localize["No response from server"]);
                    }
                }
            }
        }

        #region JSInterop
        [Inject]
        private IJSRuntime? JSRuntime { get; set; }
        #endregion
        #endregion

        /// <summary>
        /// async void because the signal interface returns void, so exceptions after the await are
        /// not seen by the sender. StateHasChanged is called because this call does not come from a
        /// Blazor event handler, so no automatic re-render follows it.
        /// </summary>
        public async void Handle(DashboardSettingUpdatedWebAssemblySignal obj)
        {
            await RefreshDashboardSettings();
            StateHasChanged();
        }
    }
}
