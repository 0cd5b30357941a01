/*
 * Draws a dashboard chart of wireless client counts grouped into "2.4" and "5" slices, plus
 * Unknown and Auto slices. RefreshChartItemsAsync loads the current group's products, their
 * elements and the access point or mesh functions on those elements. It labels each function by
 * its channel, then merges equal labels and sums their association counts. The Handle methods set
 * _isUpdated and re-render. The refresh resets that flag and rebuilds _chartItems, _total and
 * _totalClients for the title.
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
    public class ClientPerBandChartComponent : BaseDashboardChartComponent, IListener<FunctionUpdatedWebAssemblySignal>, IListener<CurrentGroupChangedWebAssemblySignal>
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

        private int _totalClients { get; set; }

        /// <summary>
        /// This marks the data as stale and requests a render; RefreshChartItemsAsync sets
        /// _isUpdated back to false.
        /// </summary>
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
            List<ElementDTO> elements = (await _elementService.GetFilteredItemsAsync(element => productIds.Contains(element.ProductId))).ToList();
            IEnumerable<int> functionIds = elements.Select(e => e.Id);
            // The element Ids held in functionIds match functions by ElementId, and only the
            // AccessPoint and Mesh roles remain.
            List<FunctionDTO> functions = (await _functionService.GetFilteredItemsAsync(function => functionIds.Contains(function.ElementId))).ToList()
                    .Where(p => p.Role == ETypeRole.AccessPoint || p.Role == ETypeRole.Mesh).ToList();

            List<DashboardChartItem> formattedChartItems = new();
            // This builds one unlabelled-by-band item per function before grouping. The parameter
            // named functions stands for a single function, and a null AssociationsNumber counts
            // as 0.
            functions.ForEach(functions =>
            {
                DashboardChartItem chartItem = new()
                {
                    Count = functions.AssociationsNumber ?? 0
                };
                // A null channel and the UNKNOWN_CHANNEL marker both give Unknown. The
                // AUTO_CHANNEL check only runs after this test fails.
                if (functions.Channel is null || functions.Channel == StaticDashboardFields.UNKNOWN_CHANNEL)
                {
                    chartItem.Name = _localize["Unknown"];
                }
                else if (functions.Channel == StaticDashboardFields.AUTO_CHANNEL)
                {
                    chartItem.Name = _localize["Auto"];
                }
                else
                {
                    // Channels below 15 are labelled "2.4" and every other channel "5": channel 6
                    // gives "2.4", while 15 and 36 both give "5".
                    chartItem.Name = functions.Channel < 15 ? "2.4" : "5";
                }
                formattedChartItems.Add(chartItem);
            });

            // Items with the same label merge and their counts add up. For example, channels 1 and
            // 11 with 4 and 2 clients become one "2.4" slice of 6. Slices are then sorted by
            // label.
            List<DashboardChartItem> chartItems =
                formattedChartItems
                .GroupBy(f => f.Name)
                .Select(fc => new DashboardChartItem()
                {
                    Name = fc.First().Name,
                    Count = fc.Sum(c => c.Count)
                })
                .OrderBy(chart => chart.Name)
                .ToList();

            // This is the number of slices, at most four since there are only four labels, and not
            // the client count.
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
