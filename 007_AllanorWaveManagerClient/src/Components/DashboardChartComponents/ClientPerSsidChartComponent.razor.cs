using Allanor.WaveManager.Client.Extensions;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;

namespace Allanor.WaveManager.Client.Components.DashboardChartComponents
{
    /// <summary>
    /// Counts connected clients per network name across the functions of the current product group,
    /// and reacts to function updates and group changes.
    /// </summary>
    public class ClientPerSsidChartComponent : BaseDashboardChartComponent,
        IListener<FunctionUpdatedWebAssemblySignal>,
        IListener<CurrentGroupChangedWebAssemblySignal>
    {
        #region Injections

        #region Properties

        /// <summary>
        /// Inject product service to request products from server
        /// </summary>
        [Inject]
        private ProductService _productService { get; set; } = null!;

        /// <summary>
        /// Inject function service to request function from server
        /// </summary>
        [Inject]
        private FunctionService _functionService { get; set; } = null!;

        /// <summary>
        /// Inject Element Service to request Element from server
        /// </summary>
        [Inject]
        private ElementService _elementService { get; set; } = null!;

        #endregion

        #endregion

        private int _totalClients { get; set; }

        #region Methods

        /// <summary>
        /// Handle function updated web assembly signal
        /// </summary>
        /// <param name="obj"></param>
        public void Handle(FunctionUpdatedWebAssemblySignal obj)
        {
            // Only marks the chart stale and re-renders; the actual data reload happens in
            // RefreshChartItemsAsync.
            _isUpdated = true;
            StateHasChanged();
        }

        /// <summary>
        /// Handle current group changed signal
        /// </summary>
        /// <param name="signal"></param>
        public void Handle(CurrentGroupChangedWebAssemblySignal signal)
        {
            _isUpdated = true;
            StateHasChanged();
        }

        /// <summary>
        /// Handle selected data in function of user selection
        /// </summary>
        /// <param name="selectedData"></param>
        protected override void HandleDataSelection(ApexCharts.SelectedData<DashboardChartItem> selectedData) { }

        /// <summary>
        /// Refresh product chart items
        /// </summary>
        /// <returns></returns>
        protected override async Task RefreshChartItemsAsync(bool mustUpdateRender = true)
        {
            // get current grouped products
            var currentProducts = await _productService.GetCurrentGroupedProductsAsync();
            // The id sequences are deferred queries, so each Contains call in the filters below
            // re-enumerates them.
            var productIds = currentProducts.Select(p => p.Id);
            var filteredElements =
                (await _elementService.GetFilteredItemsAsync(element => productIds.Contains(element.ProductId))).ToList();
            var functionIds = filteredElements.Select(e => e.Id);
            // get chart items
            var functions =
                ((await _functionService.GetFilteredItemsAsync(function => functionIds.Contains(function.ElementId))).ToList())
                .Where(p => (p.Role == ETypeRole.Station || p.Role == ETypeRole.StationShared));
            // Functions without a network name are pooled under the localized "Unknown" key, and
            // the same fallback is used for the item name so both stay in step.
            var chartItems = functions
                .ToList()
                .GroupBy(f => f.Ssid ?? _localize["Unknown"].Value)
                    .Select(fg => new DashboardChartItem
                    {
                        Name = fg.First().Ssid ?? _localize["Unknown"].Value,
                        Count = fg.Sum(c => c.AssociationsNumber ?? 0),
                        Color = fg.FirstOrDefault()?.ChartColor
                    })
                    .OrderBy(chart => chart.Name).ToList();
            // keep total and check it's not 0
            _total = chartItems.Count();
            // With no items the chart is emptied and the client total shows 0.
            _totalClients = 0;
            _chartItems.Clear();
            if (_total > 0)
            {
                foreach (var chartItem in chartItems)
                {
                    _chartItems.Add(chartItem);
                    // The title shows the client total, summed from association counts, not the
                    // number of networks held in _total.
                    _totalClients += chartItem.Count;
                }
            }
            // Both flags are reset after every refresh, so the chart is treated as current.
            _isUpdated = false;
            _areLastReceivedDataDisplayed = false;
            StateHasChanged();
        }

        /// <summary>
        /// Override get chart title function.
        /// </summary>
        /// <returns></returns>
        protected override string GetChartTitle()
        {
            if (IsExpanded)
            {
                return _localize[$"{_totalClients} clients"].Value;
            }
            else
            {
                return _localize[$"{DashboardSetting.Title} - {_totalClients} clients"].Value;
            }
        }

        /// <summary>
        /// Override get chart name function
        /// </summary>
        /// <returns></returns>
        protected override string GetChartName() => _localize["Client(s)"].Value;

        #endregion
    }
}
