using Allanor.WaveManager.Client.Components.WiFiViewComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using ApexCharts;
using Microsoft.AspNetCore.Components;

namespace Allanor.WaveManager.Client.Components.DashboardChartComponents;

/// <summary>
/// The associated client state chart component.
/// </summary>
/// <seealso cref="BaseDashboardChartComponent" />
public partial class AssociatedClientStateChartComponent : BaseDashboardChartComponent,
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
    /// Handles the specified signal.
    /// </summary>
    /// <param name="signal">The signal.</param>
    public async void Handle(CurrentGroupChangedWebAssemblySignal signal)
    {
        // Group changes, product association changes and client updates all trigger the same full
        // refresh.
        await RefreshChartItemsAsync();
    }

    /// <summary>
    /// Handles the specified group product association updated web assembly signal.
    /// </summary>
    /// <param name="obj">The object.</param>
    public async void Handle(GroupProductAssociationUpdatedWebAssemblySignal obj)
    {
        await RefreshChartItemsAsync();
    }

    /// <summary>
    /// Handles the specified associated client updated signal.
    /// </summary>
    /// <param name="obj">The object.</param>
    public async void Handle(AssociatedClientUpdatedWebAssemblySignal obj)
    {
        await RefreshChartItemsAsync();
    }

    /// <summary>
    /// Handles the data selection.
    /// </summary>
    /// <param name="selectedData">The <see cref="SelectedData{TData}"/> instance containing the event data.</param>
    protected override async void HandleDataSelection(SelectedData<DashboardChartItem> selectedData)
    {
        // Add selected client state to display filters
        var tooltipDescription = selectedData.DataPoint.Items.FirstOrDefault()?.Id;
        // Nothing is filtered or published when the clicked point has no identifier.
        if (string.IsNullOrEmpty(tooltipDescription) is false)
        {
            // The identifier is the enum description set in the refresh below, so it maps back to
            // the same state; the filter stores the state's integer value.
            var selectAssociatedClientState = tooltipDescription.GetValueFromDescription<ESnrState>();
            await _localStoreService.RemoveDisplayFiltersAsync();
            await _localStoreService.AddDisplayFilterAsync("AssociatedClientStateFilterTag", ((int)selectAssociatedClientState).ToString());

            // Notify filter has been updated
            _signalManager.PublishWebAssemblySignal(new DisplayFilterUpdatedWebAssemblySignal());
        }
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
        var associatedClients = (await _associatedClientService.GetFilteredItemsAsync((AssociatedClientDTO ac) => ac.CurrentStatus is not null && productIds.Contains(ac.CurrentStatus.ProductId))).ToList();

        // Compute total associatedClients
        _total = associatedClients.Count();

        // Set chart items
        _chartItems.Clear();

        // With no clients no items are added at all, not even zero-count states.
        if (_total > 0.0)
        {
            // Every state gets an item, including ones with zero clients, so slice order and
            // colors stay fixed across refreshes.
            foreach (ESnrState state in Enum.GetValues(typeof(ESnrState)))
            {
                // Each state rescans every client, so the cost is the number of states times the
                // number of clients; a client matches exactly one state.
                var clientCount = associatedClients.Count((AssociatedClientDTO ac) => WiFiTools.GetAssociatedClientSnrState(ac.CurrentStatus.ConnectionState, ac.CurrentStatus.Snr) == state);
                // The raw description is kept as Id for mapping clicks back, while Name holds its
                // localized text for display.
                _chartItems.Add(new DashboardChartItem
                {
                    Id = state.GetDescription(),
                    Name = _localize[state.GetDescription() ?? ""].Value,
                    Count = clientCount,
                    Color = WiFiTools.GetAssociatedClientSnrColor(state)
                });
            }
        }

        // Reset after each rebuild so the last received data is treated as no longer displayed.
        _areLastReceivedDataDisplayed = false;
        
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
