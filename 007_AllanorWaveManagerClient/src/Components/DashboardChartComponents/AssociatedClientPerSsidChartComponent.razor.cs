using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using ApexCharts;
using Microsoft.AspNetCore.Components;

namespace Allanor.WaveManager.Client.Components.DashboardChartComponents;

/// <summary>
/// The associated client per SSID chart component.
/// </summary>
/// <seealso cref="BaseDashboardChartComponent" />
public partial class AssociatedClientPerSsidChartComponent : BaseDashboardChartComponent,
    IListener<AssociatedClientUpdatedWebAssemblySignal>,
    IListener<GroupProductAssociationUpdatedWebAssemblySignal>,
    IListener<CurrentGroupChangedWebAssemblySignal>
{
    /// <summary>
    /// Gets or sets the local store service.
    /// </summary>
    /// <value>
    /// The local store service.
    /// </value>
    [Inject]
    private LocalStoreService _localStoreService { get; set; } = null!;

    /// <summary>
    /// Gets or sets the product service.
    /// </summary>
    /// <value>
    /// The product service.
    /// </value>
    [Inject]
    private ProductService _productService { get; set; } = null!;

    /// <summary>
    /// Gets or sets the associated client service.
    /// </summary>
    /// <value>
    /// The associated client service.
    /// </value>
    [Inject]
    private AssociatedClientService _associatedClientService { get; set; } = null!;

    /// <summary>
    /// Handles the specified associated client updated signal.
    /// </summary>
    /// <param name="obj">The object.</param>
    public async void Handle(AssociatedClientUpdatedWebAssemblySignal obj)
    {
        // Any client update rebuilds the whole SSID list; async void leaves failures unobserved by
        // the signal publisher.
        await RefreshChartItemsAsync();
    }

    /// <summary>
    /// Handles the specified group product association updated web assembly signal.
    /// </summary>
    /// <param name="signal">The signal.</param>
    public async void Handle(GroupProductAssociationUpdatedWebAssemblySignal signal)
    {
        await RefreshChartItemsAsync();
    }

    /// <summary>
    /// Handles the specified signal.
    /// </summary>
    /// <param name="signal">The signal.</param>
    public async void Handle(CurrentGroupChangedWebAssemblySignal signal)
    {
        await RefreshChartItemsAsync();
    }

    /// <summary>
    /// Handles the data selection.
    /// </summary>
    /// <param name="selectedData">The <see cref="SelectedData{TData}"/> instance containing the event data.</param>
    protected override async void HandleDataSelection(SelectedData<DashboardChartItem> selectedData)
    {
        // Add selected ssid to display filters
        await _localStoreService.RemoveDisplayFiltersAsync();
        // The slice identifier is the SSID or the localized "Unknown" text, so selecting the
        // unknown slice stores that text as the filter value; a null identifier is passed on if
        // the data point has no items.
        await _localStoreService.AddDisplayFilterAsync("AssociatedClientSsidFilterTag", selectedData.DataPoint.Items.FirstOrDefault()?.Id);
        
        // Notify filter has been updated
        _signalManager.PublishWebAssemblySignal(new DisplayFilterUpdatedWebAssemblySignal());
    }

    /// <summary>
    /// Refreshes the chart items asynchronous.
    /// </summary>
    /// <param name="mustUpdateRender">if set to <c>true</c> [must update render].</param>
    protected override async Task RefreshChartItemsAsync(bool mustUpdateRender = true)
    {
        // Get all associatedClients for the current group licensed products
        var products = await _productService.GetCurrentGroupedLicensedProductsAsync(ELicensedFeature.WiFi5);
        var productIds = products.Select((ProductDTO p) => p.Id);
        // Only clients whose status belongs to a licensed product of the current group are
        // counted; clients without a status are excluded.
        var associatedClients = (await _associatedClientService.GetFilteredItemsAsync((AssociatedClientDTO ac) => ac.CurrentStatus is not null && productIds.Contains(ac.CurrentStatus.ProductId))).ToList();

        // Compute total associatedClients
        _total = associatedClients.Count();

        // Set chart items
        _chartItems.Clear();

        // Items are added only when at least one client remains, and are sorted by SSID name.
        if (_total > 0.0)
        {
            // Clients with a null SSID share one slice under the localized "Unknown" label, so it
            // can merge with a real network literally named the same.
            _chartItems.AddRange(associatedClients.GroupBy((AssociatedClientDTO ac) => ac.CurrentStatus.Ssid ?? _localize["Unknown"].Value)
                .Select((IGrouping<string, AssociatedClientDTO> acg) => new DashboardChartItem { Id = acg.Key, Name = (acg.Key ?? ""), Count = acg.Count() }).OrderBy((DashboardChartItem chart) => chart.Name));
        }

        // Marks that the chart now shows refreshed, not last received, data.
        _areLastReceivedDataDisplayed = false;
        
        // Callers that render on their own can pass false to skip StateHasChanged.
        if (mustUpdateRender)
        {
            // Update components
            StateHasChanged();
        }
    }

    /// <summary>
    /// Gets the chart title.
    /// </summary>
    /// <returns>The chart title.</returns>
    protected override string GetChartTitle()
    {
        // Set chart title
        return _localize[$"{DashboardSetting.Title} - {_total} Client(s)"].Value;
    }

    /// <summary>
    /// Gets the chart name.
    /// </summary>
    /// <returns>The chart name.</returns>
    protected override string GetChartName()
    {
        // Set chart name
        return _localize["Clients"].Value;
    }
}
