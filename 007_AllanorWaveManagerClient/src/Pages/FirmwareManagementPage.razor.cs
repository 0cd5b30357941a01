/*
 * Firmware management page for users who meet the IsEditor policy. On initialization it loads all
 * firmware items from the firmware service and wraps each one in a view model that tracks grid
 * selection. Deleting selected items, deleting all, and importing each open a modal dialog. A
 * delete call goes to the service only when the dialog returns a non-cancelled result whose data
 * reads "OKResult". The list is reloaded only at initialization and whenever a firmware-updated
 * signal reaches Handle.
 */
using Allanor.WaveManager.Client.Components.FirmwareComponents;
using Allanor.WaveManager.Client.Components.FirmwareComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.FirmwareServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Blazored.Modal.Services;
using Blazored.Modal;
using Blazored.Toast.Services;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Allanor.WaveManager.Shared.SignalR;

namespace Allanor.WaveManager.Client.Pages;

[Authorize(Policy = "IsEditor")]
public partial class FirmwareManagementPage : WMComponentBase, IListener<FirmwareUpdatedWebAssemblySignal>
{
    public const string PAGE_URL = "/Resources/Firmware";

    [Inject]
    private IStringLocalizer<FirmwareManagementPage> _localize { get; set; }
    [Inject]
    private IModalService _modalService { get; set; }
    
    [Inject]
    private IToastService _toastService { get; set; }
    [Inject]
    private FirmwareService _firmwareService { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; }
    private List<FirmwareVM>? _firmwareVMs;

    private SortingGrid<FirmwareVM> _sortingGrid;

    protected override async Task OnInitializedAsync()
    {
        await RefreshFirmwaresAsync();
    }

    private async Task RefreshFirmwaresAsync()
    {
        var firmwares = await _firmwareService.GetAllItemsAsync();
        // Each DTO gets a fresh view model, so a reload clears any earlier selection state.
        _firmwareVMs = firmwares.Select(dto => new FirmwareVM(dto)).ToList();
    }

    private void OnSelectAllClicked()
    {
        // Copies the grid's select-all state onto every item. StateHasChanged then redraws the row
        // checkboxes.
        _firmwareVMs.ForEach(f => f.IsSelected = _sortingGrid.IsAllSelected);
        StateHasChanged();
    }

    private async Task OnRemoveSelectedFirmwaresClicked()
    {
        var selectedFirmwareVMs = _firmwareVMs.Where(s => s.IsSelected).ToList();

        // Stops with a warning before any dialog opens when nothing is selected.
        if (!selectedFirmwareVMs.Any())
        {
            _toastService.ShowWarning(_localize["Please select at least one firmware"]);
            return;
        }

        var parameters = new ModalParameters();
        parameters.Add("Text", _localize["Do you really want to delete these firmwares?"].Value);

        var modal = _modalService.Show<ConfirmationComponent>(_localize["Delete selected firmwares"], parameters);
        var result = await modal.Result;

        // A null or cancelled result skips deletion, as does any data other than "OKResult".
        if (result is not null && !result.Cancelled)
        {
            if (result.Data?.ToString() == "OKResult")
            {
                // Ids are sent as strings. The local list is not changed here.
                await _firmwareService.DeleteMultipleItemsAPI(selectedFirmwareVMs.Select(f => f.Id.ToString()).ToArray());
            }
        }
    }

    private async Task OnRemoveAllFirmwaresClicked()
    {
        var parameters = new ModalParameters();
        parameters.Add("Text", _localize["Do you really want to delete all firmwares ?"].Value);

        var modal = _modalService.Show<ConfirmationComponent>(_localize["Delete all firmwares"], parameters);
        var result = await modal.Result;

        if (result is not null && !result.Cancelled)
        {
            if (result.Data?.ToString() == "OKResult")
            {
                await _firmwareService.DeleteAllItemsAPI();
            }
        }
    }

    private async void OnImportClicked()
    {
        var result = await _modalService.Show<FirmwareImportComponent>(_localize["Import a new firmware"], new ModalParameters()).Result;
    }

    public async void Handle(FirmwareUpdatedWebAssemblySignal obj)
    {
        await RefreshFirmwaresAsync();
        StateHasChanged();
    }
}
