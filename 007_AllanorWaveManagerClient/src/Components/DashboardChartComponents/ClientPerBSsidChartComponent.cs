/*
 * Draws a dashboard chart of wireless client counts with one slice per BSSID.
 * RefreshChartItemsAsync goes from the current group's products to their elements, then to the
 * access point or mesh functions on those elements, and sums their association counts per BSSID.
 * The Handle methods only set _isUpdated and request a render. The refresh clears that flag and
 * rebuilds _chartItems, _total and _totalClients, which the title reads.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using ApexCharts;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace Allanor.WaveManager.Client.Components.DashboardChartComponents
{
    public class ClientPerBSsidChartComponent : BaseDashboardChartComponent, IListener<FunctionUpdatedWebAssemblySignal>, IListener<CurrentGroupChangedWebAssemblySignal>
    {
        /// <summary>
        /// A refresh queries these services in order: products, then elements, then functions, with
        /// each filter built from the previous result.
        /// </summary>
        [Inject]
        private ProductService _productService { get; set; }
        [Inject]
        private FunctionService _functionService { get; set; }
        [Inject]
        private ElementService _elementService { get; set; }

        /// <summary>
        /// This is the sum of all slice counts shown in the title, and it is rebuilt from zero on
        /// every refresh.
        /// </summary>
        private int _totalClients { get; set; }

        public void Handle(FunctionUpdatedWebAssemblySignal obj)
        {
            _isUpdated = true;
            StateHasChanged();
        }

        public void Handle(CurrentGroupChangedWebAssemblySignal signal)
        {
            _isUpdated = true;
            StateHasChanged();
        }

        protected override void HandleDataSelection(SelectedData<DashboardChartItem> selectedData)
        {
        }

        protected override async Task RefreshChartItemsAsync(bool mustUpdateRender = true)
        {
            ProductDTO[] products = await _productService.GetCurrentGroupedProductsAsync();
            IEnumerable<string> productIds = products.Select(p => p.Id);
            // Only elements of the current group's products are kept. Their Ids, held in
            // functionIds, then select functions by ElementId.
            List<ElementDTO> elements = (await _elementService.GetFilteredItemsAsync(element => productIds.Contains(element.ProductId))).ToList();
            IEnumerable<int> functionIds = elements.Select(e => e.Id);
            // Functions with no BSSID share one slice keyed by the localized Unknown text, and a
            // null AssociationsNumber counts as 0. Each slice takes the ChartColor of its first
            // function. For example, two functions on one BSSID with 3 and 5 associations give one
            // slice with Count 8.
            List<DashboardChartItem> chartItems =
                (await _functionService.GetFilteredItemsAsync(function => functionIds.Contains(function.ElementId))).ToList()
                    .Where(p => p.Role == ETypeRole.AccessPoint || p.Role == ETypeRole.Mesh)
                    .ToList()
                    .GroupBy(f => f.BSsid ?? _localize["Unknown"].Value)
                    .Select(fg => new DashboardChartItem()
                    {
                        Name = fg.First().BSsid ?? _localize["Unknown"],
                        Count = fg.Sum(c => c.AssociationsNumber ?? 0),
                        Color = fg.FirstOrDefault()?.ChartColor
                    })
                    .OrderBy(chart => chart.Name)
                    .ToList();

            // This counts slices, not clients: two BSSIDs with 3 and 5 clients give _total 2 and
            // _totalClients 8.
            _total = chartItems.Count();

            // With no items the chart is emptied and the client total shows 0.
            _totalClients = 0;
            _chartItems.Clear();
            if (_total > 0)
            {
                foreach (DashboardChartItem f in chartItems)
                {
                    _chartItems.Add(f);
                    _totalClients += f.Count;
                }
            }

            // This clears the stale flag that the Handle methods set.
            _isUpdated = false;
            _areLastReceivedDataDisplayed = false;
            StateHasChanged();
        }

        protected override string GetChartTitle()
        {
            if (IsExpanded)
            {
                // The formatted text is itself the localization key, so with 12 clients the key is
                // "12 clients".
                return _localize[$"{_totalClients} clients"];
            }
            return _localize[$"{DashboardSetting.Title} - {_totalClients} clients"];
        }

        protected override string GetChartName()
        {
            return _localize["Client(s)"];
        }
    }
}
