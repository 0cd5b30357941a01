/*
 * Shows the list of alarm settings and, for each one, what it applies to: a product, a zone group
 * or everything. Groups are loaded before alarm settings because each setting's group name is
 * looked up in the cached group list. When an alarm setting or group update signal arrives, the
 * component reloads its lists and re-renders. Its buttons open a creation modal, or, after a
 * confirmation modal, delete all alarm settings and report the outcome in a toast.
 */
using Allanor.WaveManager.Client.Components.AlarmSettingComponents;
using Allanor.WaveManager.Client.Components.AlarmSettingComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Groups;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Configuration;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.SettingComponents;

public partial class AlarmSettingComponent : WMComponentBase,
    Shared.SignalR.IListener<AlarmSettingUpdatedWebAssemblySignal>,
    Shared.SignalR.IListener<GroupUpdatedWebAssemblySignal>
{
    /// <summary>
    /// View models bound to the list; the whole list is rebuilt on every refresh rather than
    /// patched.
    /// </summary>
    private List<AlarmSettingVM> _alarmSettingVMs;
    /// <summary>
    /// Cache of groups used only to turn a setting's GroupId into a display name; it must be filled
    /// before RefreshAlarmSettings runs.
    /// </summary>
    private List<GroupDTO> _currentGroupDTOs;

    [Inject] IStringLocalizer<AlarmSettingComponent> _localize { get; set; }
    [Inject] IModalService _modalService { get; set; }
    [Inject] IToastService _toastService { get; set; }
    [Inject] AlarmSettingService _alarmSettingService { get; set; }
    [Inject] GroupService _groupService { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // Order matters: RefreshAlarmSettings reads _currentGroupDTOs, so groups are fetched
        // first.
        await RefreshGroups();
        await RefreshAlarmSettings();
    }

    private async Task RefreshGroups()
    {
        GroupDTO[] alarmSettingDTOs = await _groupService.GetAllItemsAsync();
        _currentGroupDTOs = alarmSettingDTOs.ToList();
    }

    private async Task RefreshAlarmSettings()
    {
        AlarmSettingDTO[] alarmSettingDTOs = await _alarmSettingService.GetAllItemsAsync();

        // ProductId wins over GroupId, so a DTO carrying both is shown as a product setting; a DTO
        // with neither applies to all.
        _alarmSettingVMs = alarmSettingDTOs.Select(dto =>
        {
            // Create VM
            AlarmSettingVM vm = new AlarmSettingVM(dto);

            // Format groups/products
            if (!string.IsNullOrEmpty(dto.ProductId))
            {
                vm.AlarmAppliedTo = EAlarmAppliedTo.Product;
                vm.FormattedAppliedTo = dto.ProductId;
            }
            else if (dto.GroupId != null)
            {
                vm.AlarmAppliedTo = EAlarmAppliedTo.ZoneGroup;
                // If the group is not in the cache, the label falls back to an empty string
                // instead of throwing.
                vm.FormattedAppliedTo = _currentGroupDTOs.FirstOrDefault(grp => grp.Id == dto.GroupId)?.Name ?? "";
            }
            else
            {
                vm.AlarmAppliedTo = EAlarmAppliedTo.All;
                vm.FormattedAppliedTo = _localize["All"];

            }

            return vm;

        }).ToList();
    }

    private async void OnCreateClicked()
    {
        IModalReference op = _modalService.Show<AlarmSettingCreationComponent>(
            _localize["Create a new alarm setting"],
            new ModalParameters());
        
        ModalResult response = await op.Result;
    }

    private async void OnResetClicked()
    {
        // Ask confirmation
        ModalParameters par = new ModalParameters();
        par.Add("Text", _localize["Do you really want to reset alarm settings?"].Value);

        IModalReference op = _modalService.Show<ConfirmationComponent>(_localize["Reset alarm settings"], par);
        ModalResult result = await op.Result;
        // Only an explicit confirmation goes on; a null or cancelled result, or data other than
        // "OKResult", stops before anything is deleted.
        if (result == null || result.Cancelled)
            return;
        if (result.Data?.ToString() != "OKResult")
            return;

        // Delete all
        DeleteMultipleOperationResponseDTO response = await _alarmSettingService.DeleteAllItemsAPI();
        if (response != null)
        {
            // The toast reports only the first delete response; an empty response list means there
            // was nothing to delete.
            if (!response.DeleteOperationResponses.Any() || response.DeleteOperationResponses[0].IsDeleted == true)
            {
                _toastService.ShowSuccess(_localize["Alarm settings have been reset successfully."]);
            }
            else
            {
                _toastService.ShowError(_localize["An error has occured, error : " + response.DeleteOperationResponses[0].ErrorMessage]);
            }
        }
        else
        {
            // A null response from the delete call is reported as the server not answering.
            _toastService.ShowError(_localize["No response from server"]);
        }
    }

    #region Signals

    public async void Handle(AlarmSettingUpdatedWebAssemblySignal obj)
    {
        await RefreshAlarmSettings();
        // A signal handler is not a Blazor UI event, so the view is not re-rendered automatically
        // and must be asked to.
        StateHasChanged();
    }

    public async void Handle(GroupUpdatedWebAssemblySignal obj)
    {
        await RefreshGroups();
        // Settings are rebuilt after groups so their labels show renamed or removed groups.
        await RefreshAlarmSettings();
        StateHasChanged();

    }

    #endregion

}
