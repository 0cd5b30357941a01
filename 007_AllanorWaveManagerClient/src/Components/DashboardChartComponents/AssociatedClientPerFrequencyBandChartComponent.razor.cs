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
/// The associated client per frequency band chart component.
/// </summary>
/// <seealso cref="BaseDashboardChartComponent" />
public partial class AssociatedClientPerFrequencyBandChartComponent : BaseDashboardChartComponent,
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
        // Each signal triggers a full refetch and rebuild of the chart items; async void means
        // exceptions thrown here are not observed by the caller.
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
    /// Refreshes the chart items asynchronous.
    /// </summary>
    /// <param name="mustUpdateRender">if set to <c>true</c> [must update render].</param>
    protected override async Task RefreshChartItemsAsync(bool mustUpdateRender = true)
    {
        // Get all associatedClients for the current group licensed products
        var products = await _productService.GetCurrentGroupedLicensedProductsAsync(ELicensedFeature.WiFi5);
        // This sequence is deferred and is re-enumerated for every client tested in the filter
        // below.
        var productIds = products.Select((ProductDTO p) => p.Id);
        // Clients without a current status are dropped here, which keeps the later grouping from
        // dereferencing a null status.
        var associatedClients = (await _associatedClientService.GetFilteredItemsAsync((AssociatedClientDTO ac) => ac.CurrentStatus is not null && productIds.Contains(ac.CurrentStatus.ProductId))).ToList();

        // Compute total associatedClients
        _total = associatedClients.Count();

        // Set chart items
        _chartItems.Clear();

        // With no clients the list stays empty, so the chart shows no slices rather than
        // zero-count ones.
        if (_total > 0.0)
        {
            // Channels 1 to 14 are counted as 2.4 GHz and every other channel as 5, so two clients
            // on channels 6 and 36 give one item each, keyed "2.4" and "5".
            _chartItems.AddRange(associatedClients.GroupBy((AssociatedClientDTO ac) => ac.CurrentStatus.Channel < 15 ? "2.4" : "5")
                .Select((IGrouping<string, AssociatedClientDTO> acg) => new DashboardChartItem { Id = acg.Key, Name = (acg.Key ?? ""), Count = acg.Count() }).OrderBy((DashboardChartItem chart) => chart.Name));
        }

        // Cleared after every rebuild so the view knows the displayed items no longer match the
        // last received data.
        _areLastReceivedDataDisplayed = false;
        
        // Pass false when the caller renders itself, to avoid a second render.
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
