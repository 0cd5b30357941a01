/*
 * Blazor page that loads every dashboard setting, sorts them by OrderNumber and renders one chart
 * component for each displayed setting, with a spinner until the first load finishes. The charts
 * report selection, drop and expand events back through callbacks. Selecting a chart and then
 * dropping it onto another moves it in the sorted list, renumbers every setting and saves each one
 * through the setting service. An expand request opens the same chart type in a modal with
 * IsExpanded set. A dashboard-setting-updated signal reloads the list and discards any pending
 * selection.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Client.Services.HttpServices;
using Allanor.WaveManager.Client.Services;
using Blazored.Toast.Services;
using Blazored.Modal.Services;
using Blazored.Modal;
using Blazored.LocalStorage;
using Allanor.WaveManager.Shared.DTO;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;

namespace Allanor.WaveManager.Client.Pages;

[Route("/Dashboard")]
public class DashboardPage : WMComponentBase, Shared.SignalR.IListener<DashboardSettingUpdatedWebAssemblySignal>
{
    #region Private members
    [Inject] private IStringLocalizer<DashboardPage> _localize { get; set; } = null!;
    [Inject] private DashboardSettingService _dashboardSettingService { get; set; } = null!;
    [Inject] private IModalService _modalService { get; set; } = null!;
    [Inject] private NavigationManager _navigationManager { get; set; } = null!;

    /// <summary>
    /// Stays null until the first load finishes, and BuildRenderTree shows the spinner while it is
    /// null. Holds all settings, hidden ones included, in ascending OrderNumber, and the drop
    /// handler reorders it in place.
    /// </summary>
    private List<DashboardSettingDTO>? _sortedDashboardSettingDTOs { get; set; }

    /// <summary>
    /// Chart most recently reported by OnDashboardChartSelected, and the item that a later drop
    /// moves.
    /// </summary>
    private DashboardSettingDTO? _selectedDashboardSettingDTO { get; set; }
    /// <summary>
    /// Chart the selected one was dropped onto. It is cleared whenever a new selection starts, so
    /// each drop pairs with the latest selection.
    /// </summary>
    private DashboardSettingDTO? _droppedDashboardSettingDTO { get; set; }

    protected override void OnInitialized()
    {
        // Publishes a request to close the product detail view as soon as the page initializes.
        _signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());
        base.OnInitialized();
    }

    protected override async Task OnInitializedAsync()
    {
        await RefreshDashboardSettings();
    }

    /// <summary>
    /// Both markers are reset before reloading, so a drop after a reload needs a fresh selection
    /// rather than reusing an object from the old list.
    /// </summary>
    private async Task RefreshDashboardSettings()
    {
        _selectedDashboardSettingDTO = null;
        _droppedDashboardSettingDTO = null;

        var dashboardSettingDTOs = await _dashboardSettingService.GetAllItemsAsync();
        _sortedDashboardSettingDTOs = dashboardSettingDTOs.OrderBy(x => x.OrderNumber).ToList();

        // An explicit re-render is requested because this method also runs from the signal
        // handler, outside Blazor's own event and lifecycle flow.
        StateHasChanged();
    }

    private void OnUpdateDashboardSettingsClicked()
    {
        _navigationManager.NavigateTo("/setting/50");
    }

    /// <summary>
    /// Runs synchronously despite the async signature and only records the selection.
    /// </summary>
    protected async Task OnDashboardChartSelected(DashboardSettingDTO dashboardSettingDTO)
    {
        _selectedDashboardSettingDTO = dashboardSettingDTO;
        _droppedDashboardSettingDTO = null;
    }

    /// <summary>
    /// Example with A,B,C,D numbered 1 to 4. Dropping A onto C removes A (B,C,D), finds C at index
    /// 1, and since 1 &lt; 3 inserts at 2, giving B,C,A,D. Dropping D onto B removes D (A,B,C),
    /// finds B at 1, and since 4 &gt;= 2 inserts at 1, giving A,D,B,C. Moving down lands after the
    /// target and moving up lands before it. With no selection or the same Id, nothing changes.
    /// </summary>
    protected async Task OnDashboardChartDropped(DashboardSettingDTO dashboardSettingDTO)
    {
        int itemIndex = 0;
        _droppedDashboardSettingDTO = dashboardSettingDTO;
        if (_selectedDashboardSettingDTO != null && _droppedDashboardSettingDTO != null
            && _selectedDashboardSettingDTO.Id != _droppedDashboardSettingDTO.Id)
        {
            // Removal comes first so that dropIndex is measured in the list without the moved
            // item.
            _sortedDashboardSettingDTOs!.RemoveAll(x => x.Id == _selectedDashboardSettingDTO.Id);
            var dropIndex = _sortedDashboardSettingDTOs.FindIndex(x => x.Id == _droppedDashboardSettingDTO.Id);

            if (_selectedDashboardSettingDTO.OrderNumber >= _droppedDashboardSettingDTO.OrderNumber)
            {
                _sortedDashboardSettingDTOs.Insert(dropIndex, _selectedDashboardSettingDTO!);
            }
            else
            {
                _sortedDashboardSettingDTOs.Insert(dropIndex + 1, _selectedDashboardSettingDTO!);
            }

            // Every setting, hidden ones too, is renumbered from 1 in list order. Each one is
            // saved with its own awaited call, one after another.
            foreach (var item in _sortedDashboardSettingDTOs!)
            {
                ++itemIndex;
                item.OrderNumber = itemIndex;
                await _dashboardSettingService.UpdateItemAPI(item);
            }
        }
    }

    /// <summary>
    /// Clears the drag markers and shows the chart in a modal titled with the setting's Title. A
    /// type without a case here opens nothing.
    /// </summary>
    protected async Task OnDashbordChartExpandRequested(DashboardSettingDTO dashboardSettingDTO)
    {
        _selectedDashboardSettingDTO = null;
        _droppedDashboardSettingDTO = null;
        var modalParameter = new ModalParameters();
        modalParameter.Add("DashboardSetting", dashboardSettingDTO);
        modalParameter.Add("IsExpanded", true);
        switch (dashboardSettingDTO.Type)
        {
            case EDashboardSettingType.ProductState:
                _modalService.Show<Components.DashboardChartComponents.ProductStateChartComponent>(dashboardSettingDTO.Title, modalParameter);
                break;
            case EDashboardSettingType.Role:
                _modalService.Show<Components.DashboardChartComponents.RoleChartComponent>(dashboardSettingDTO.Title, modalParameter);
                break;
            case EDashboardSettingType.AssociatedClientPerSsid:
                _modalService.Show<Components.DashboardChartComponents.ClientPerSsidChartComponent>(dashboardSettingDTO.Title, modalParameter);
                break;
            case EDashboardSettingType.AssociatedClientPerChannel:
                _modalService.Show<Components.DashboardChartComponents.ClientPerChannelChartComponent>(dashboardSettingDTO.Title, modalParameter);
                break;
            case EDashboardSettingType.AssociatedClientPerFrequencyBand:
                _modalService.Show<Components.DashboardChartComponents.ClientPerBandChartComponent>(dashboardSettingDTO.Title, modalParameter);
                break;
            case EDashboardSettingType.AssociatedClientPerBSsid:
                _modalService.Show<Components.DashboardChartComponents.ClientPerBSsidChartComponent>(dashboardSettingDTO.Title, modalParameter);
                break;
        }
    }

    #endregion
    #region Signal Handling
    /// <summary>
    /// Any update signal triggers a full reload from the service rather than a merge.
    /// </summary>
    public async void Handle(DashboardSettingUpdatedWebAssemblySignal obj)
    {
        await RefreshDashboardSettings();
    }
    #endregion
    #region Rendering
    /// <summary>
    /// Same type-to-component mapping as the expand switch. Unmapped types yield null, and the
    /// render loop skips them.
    /// </summary>
    private static Type? GetDashboardChartComponentType(EDashboardSettingType type) => type switch
    {
        EDashboardSettingType.ProductState => typeof(Components.DashboardChartComponents.ProductStateChartComponent),
        EDashboardSettingType.Role => typeof(Components.DashboardChartComponents.RoleChartComponent),
        EDashboardSettingType.AssociatedClientPerSsid => typeof(Components.DashboardChartComponents.ClientPerSsidChartComponent),
        EDashboardSettingType.AssociatedClientPerChannel => typeof(Components.DashboardChartComponents.ClientPerChannelChartComponent),
        EDashboardSettingType.AssociatedClientPerFrequencyBand => typeof(Components.DashboardChartComponents.ClientPerBandChartComponent),
        EDashboardSettingType.AssociatedClientPerBSsid => typeof(Components.DashboardChartComponents.ClientPerBSsidChartComponent),
        _ => null
    };

    /// <summary>
    /// Builds a full-height column with a scrolling card. The card holds a header with the
    /// localized title and a settings button, followed by a wrapping row of charts.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column fullscreen");
        builder.AddAttribute(2, "style", "width:100%");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "overflow-auto");
        builder.AddAttribute(5, "style", "flex:1 1 auto;");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "card mx-2 mb-0");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "card-header d-flex flex-row align-items-center");
        builder.OpenElement(10, "h2");
        builder.AddAttribute(11, "class", "smallcaps");
        builder.AddContent(12, _localize["Dashboards"].Value);
        builder.CloseElement();
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", " card-tools ml-auto");
        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "class", "btn btn-outline-secondary");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "id", "addUser");
        builder.AddAttribute(19, "title", _localize["Update dashboard settings"].Value);
        // The click navigates to the dashboard settings route.
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnUpdateDashboardSettingsClicked));
        builder.AddMarkupContent(21, "<i class=\"fa fa-cog\"></i> ");
        builder.AddContent(22, _localize["Dashboard settings"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "d-flex flex-wrap flex-stretch");
        builder.AddAttribute(25, "draggable", "true");
        builder.AddAttribute(26, "style", "width:100%");
        if (_sortedDashboardSettingDTOs != null)
        {
            // Only settings with IsDisplayed are drawn, though reordering still renumbers the
            // hidden ones.
            foreach (var dashboardSettingDTO in _sortedDashboardSettingDTOs.Where(x => x.IsDisplayed))
            {
                var componentType = GetDashboardChartComponentType(dashboardSettingDTO.Type);
                if (componentType == null)
                {
                    continue;
                }

                // Sequence numbers 27 to 32 repeat on every loop pass, which Blazor accepts for
                // components emitted in a loop.
                builder.OpenComponent(27, componentType);
                builder.AddComponentParameter(28, "DashboardSetting", dashboardSettingDTO);
                builder.AddComponentParameter(29, "IsExpanded", false);
                // The parameter names spelled "Dashbord" must match the chart components'
                // parameter names exactly, or the parameter cannot be set on the component.
                builder.AddComponentParameter(30, "OnDashbordChartSelected", EventCallback.Factory.Create<DashboardSettingDTO>(this, OnDashboardChartSelected));
                builder.AddComponentParameter(31, "OnDashbordChartDropped", EventCallback.Factory.Create<DashboardSettingDTO>(this, OnDashboardChartDropped));
                builder.AddComponentParameter(32, "OnDashbordChartExpandRequested", EventCallback.Factory.Create<DashboardSettingDTO>(this, OnDashbordChartExpandRequested));
                builder.CloseComponent();
            }
        }
        else
        {
            // Shown only while the list has not been loaded yet.
            builder.OpenComponent<Components.SharedComponents.SpinnerComponent>(33);
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Closes, in order, the card, the scrolling area and the outer column.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
    #endregion
}
