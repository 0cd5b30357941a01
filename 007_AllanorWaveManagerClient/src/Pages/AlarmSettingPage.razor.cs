/*
 * Lists the alarm settings for editors. It loads all groups and then all alarm settings, and turns
 * each setting into a view model labelled with what it applies to: one product, one zone group, or
 * everything. Group names are looked up in the cached group list, so that list must be filled
 * before settings are mapped. A confirmation dialog guards a reset that deletes every setting on
 * the server and reports the outcome in a toast. Update signals for settings or groups reload the
 * data and request a re-render.
 */
using Allanor.WaveManager.Client.Components.AlarmSettingComponents;
using Allanor.WaveManager.Client.Components.AlarmSettingComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Helpers;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Microsoft.VisualBasic;
using BlazorDownloadFile;
using System;
using System.Linq;
using System.Threading.Tasks;
using Blazored.Modal;
using Blazored.Modal.Services;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Toast.Services;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.DTO.Groups;
using System.Collections.Generic;

namespace Allanor.WaveManager.Client.Pages
{
    #region ALARM SETTINGS PAGE

    [Route(AlarmSettingPage.PAGE_URL)]
    [Authorize(Policy = "IsEditor")]
    public partial class AlarmSettingPage : WMComponentBase,
        Shared.SignalR.IListener<AlarmSettingUpdatedWebAssemblySignal>, 
        Shared.SignalR.IListener<GroupUpdatedWebAssemblySignal>
    {
        public const string PAGE_URL = "/Settings/Alarms";

        [Inject] private IStringLocalizer<AlarmSettingPage> _localize { get; set; }
        [Inject] private IModalService _modalService { get; set; }
        [Inject] private IToastService _toastService { get; set; }
        [Inject] private AlarmSettingService _alarmSettingService { get; set; }
        [Inject] private GroupService _groupService { get; set; }

        /// <summary>
        /// View models bound by the page, rebuilt as a whole on each refresh rather than updated in
        /// place.
        /// </summary>
        private List<AlarmSettingVM> _alarmSettingVMs;
        /// <summary>
        /// Cached group list, read here only to turn a setting's group id into its display name
        /// during mapping.
        /// </summary>
        private List<GroupDTO> _currentGroupDTOs;

        protected override async Task OnInitializedAsync()
        {
            // Groups are loaded first because the settings mapping reads the cached group list to
            // name each group.
            await RefreshGroups();
            await RefreshAlarmSettings();
        }

        // =================================== HELPERS ===================================

        private async Task RefreshGroups()
        {
            var groupDTOs = await _groupService.GetAllItemsAsync();
            _currentGroupDTOs = groupDTOs.ToList();
        }

        private async Task RefreshAlarmSettings()
        {
            var alarmSettingDTOs = await _alarmSettingService.GetAllItemsAsync();

            _alarmSettingVMs = alarmSettingDTOs.Select(dto =>
            {
                var vm = new AlarmSettingVM(dto);
                // Product takes precedence, so a setting carrying both a product id and a group id
                // is shown as a product setting; an empty product id counts as absent.
                if (!string.IsNullOrEmpty(dto.ProductId))
                {
                    vm.AlarmAppliedTo = EAlarmAppliedTo.Product;
                    vm.FormattedAppliedTo = dto.ProductId;
                }
                else if (dto.GroupId != null)
                {
                    vm.AlarmAppliedTo = EAlarmAppliedTo.ZoneGroup;
                    // A group id with no match in the cached list leaves the label as an empty
                    // string instead of failing.
                    vm.FormattedAppliedTo = _currentGroupDTOs.FirstOrDefault(grp => grp.Id == dto.GroupId)?.Name ?? "";
                }
                else
                {
                    // With neither a product id nor a group id, the setting applies to everything
                    // and is labelled with the localized "All".
                    vm.AlarmAppliedTo = EAlarmAppliedTo.All;
                    vm.FormattedAppliedTo = _localize["All"];
                }

                return vm;
            }).ToList();
        }

        // =================================== EVENTS ===================================

        private async void OnCreateClicked()
        {
            // Opens the creation dialog and waits until it is closed.
            var modalResult = await _modalService.Show<AlarmSettingCreationComponent>(_localize["Create a new alarm setting"], new ModalParameters()).Result;
        }
        private async void OnResetClicked()
        {
            var parameters = new ModalParameters();
            parameters.Add("Text", _localize["Do you really want to reset alarm settings?"].Value);

            var modalResult = await _modalService.Show<ConfirmationComponent>(_localize["Reset alarm settings"], parameters).Result;
            if (modalResult != null && !modalResult.Cancelled)
            {
                // Only the exact "OKResult" data from the confirmation dialog triggers deletion,
                // so a cancelled dialog, a null result or any other data leaves the settings
                // untouched.
                if (modalResult.Data?.ToString() == "OKResult")
                {
                    var response = await _alarmSettingService.DeleteAllItemsAPI();

                    if (response != null)
                    {
                        // Every delete response is checked, and the first failing one is reported
                        // for the whole reset.
                        if (response.DeleteOperationResponses.All(r => r.IsDeleted))
                            _toastService.ShowSuccess(_localize["Alarm settings have been reset successfully."]);
                        else
                            _toastService.ShowError(_localize["An error has occured, error : " + response.DeleteOperationResponses.First(r => !r.IsDeleted).ErrorMessage]);
                    }
                    else
                    {
                        // A null response is reported as the server not answering, which is kept
                        // apart from individual delete failures.
                        _toastService.ShowError(_localize["No response from server"]);
                    }
                }
            }
         }

        // ============================ SIGNALR SIGNALS HANDLE ============================

        public async void Handle(AlarmSettingUpdatedWebAssemblySignal obj)
        {
            // Only the settings are reloaded here, and group names come from the existing cache.
            await RefreshAlarmSettings();

            // The signal arrives outside Blazor's own event handling, so a re-render has to be
            // requested explicitly.
            StateHasChanged();
        }
        public async void Handle(GroupUpdatedWebAssemblySignal obj)
        {
            // Refresh the groups then the alarm settings, as the group name may have changed
            await RefreshGroups();
            await RefreshAlarmSettings();

            StateHasChanged();
        }
    }
    #endregion
}
