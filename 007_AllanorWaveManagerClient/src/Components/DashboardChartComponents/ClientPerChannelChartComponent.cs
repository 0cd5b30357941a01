/*
 * Draws a dashboard chart of wireless client counts with one slice per channel, each slice
 * coloured from a fixed channel table. OnInitialized fills that table before the base
 * initialization. RefreshChartItemsAsync depends on the table because it reads the unknown and
 * auto entries by direct index. A refresh goes from the current group's products to their elements
 * and to the access point or mesh functions on them, labels and colours each function by channel,
 * then merges labels and sums association counts. The Handle methods set _isUpdated and re-render,
 * and the refresh resets that flag and rebuilds _chartItems, _total and _totalClients.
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
    public class ClientPerChannelChartComponent : BaseDashboardChartComponent, IListener<FunctionUpdatedWebAssemblySignal>, IListener<CurrentGroupChangedWebAssemblySignal>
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
        /// Maps a channel number, or the auto and unknown markers, to a chart colour. A channel
        /// without an entry is drawn in the unknown colour.
        /// </summary>
        private Dictionary<int, string> _channel2Colors = new();
        /// <summary>
        /// This is the sum of all slice counts shown in the title, and it is rebuilt from zero on
        /// every refresh.
        /// </summary>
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

        protected override void OnInitialized()
        {
            // The colour table is filled first. With an empty table, the direct indexing of the
            // unknown and auto entries during a refresh would throw KeyNotFoundException.
            InitChannelColors();
            base.OnInitialized();
        }

        /// <summary>
        /// Selecting a slice has no effect in this chart.
        /// </summary>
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
            // AccessPoint and Mesh roles are kept.
            List<FunctionDTO> functions =
                (await _functionService.GetFilteredItemsAsync(function => functionIds.Contains(function.ElementId))).ToList()
                    .Where(p => p.Role == ETypeRole.AccessPoint || p.Role == ETypeRole.Mesh)
                    .ToList();

            List<DashboardChartItem> formattedChartItems = new();
            // This creates one item per function, named and coloured by its channel, before any
            // grouping. The parameter named functions stands for a single function, and a null
            // AssociationsNumber counts as 0.
            functions.ForEach(functions =>
            {
                DashboardChartItem chartItem = new()
                {
                    Count = functions.AssociationsNumber ?? 0
                };
                // A null channel and the UNKNOWN_CHANNEL marker both fall into the Unknown slice
                // with the unknown colour.
                if (functions.Channel is null || functions.Channel == StaticDashboardFields.UNKNOWN_CHANNEL)
                {
                    chartItem.Name = _localize["Unknown"];
                    chartItem.Color = _channel2Colors[StaticDashboardFields.UNKNOWN_CHANNEL];
                }
                else if (functions.Channel == StaticDashboardFields.AUTO_CHANNEL)
                {
                    chartItem.Name = _localize["Auto"];
                    chartItem.Color = _channel2Colors[StaticDashboardFields.AUTO_CHANNEL];
                }
                else
                {
                    // The label is the plain channel number, so channel 36 becomes "36".
                    chartItem.Name = functions.Channel.ToString();
                    // A channel that is not in the table gets the unknown colour, e.g. 165 is
                    // mapped but 169 is not.
                    chartItem.Color = _channel2Colors.TryGetValue(functions.Channel.Value, out string channelColor)
                        ? channelColor
                        : _channel2Colors[StaticDashboardFields.UNKNOWN_CHANNEL];
                }
                formattedChartItems.Add(chartItem);
            });

            // Items with equal labels merge and their counts add up. The slice keeps the colour of
            // its first item, since items with the same channel label got their colour from the
            // same lookup. OrderBy compares labels as strings, so "11" sorts before "36" and "36"
            // before "6".
            List<DashboardChartItem> chartItems =
                formattedChartItems
                    .GroupBy(f => f.Name)
                    .Select(fc => new DashboardChartItem()
                    {
                        Name = fc.First().Name,
                        Count = fc.Sum(c => c.Count),
                        Color = fc.First().Color
                    })
                    .OrderBy(chart => chart.Name)
                    .ToList();

            // This counts slices, not clients: channels 6 and 36 with 3 and 5 clients give _total
            // 2 and _totalClients 8.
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

        /// <summary>
        /// This refills the colour table from scratch. The Clear keeps a second call from throwing,
        /// because Dictionary.Add rejects a key that is already present. The table has entries for
        /// the auto and unknown markers, channels 1 to 15 and a set of higher channels. Any channel
        /// not listed falls back to the unknown colour during a refresh.
        /// </summary>
        public void InitChannelColors()
        {
            _channel2Colors.Clear();
            _channel2Colors.Add(StaticDashboardFields.AUTO_CHANNEL, "#5C5C5C");
            _channel2Colors.Add(1, "#9BC4E5");
            _channel2Colors.Add(2, "#310106");
            _channel2Colors.Add(3, "#04640D");
            _channel2Colors.Add(4, "#FEFB0A");
            _channel2Colors.Add(5, "#89BD9E");
            _channel2Colors.Add(6, "#E115C0");
            _channel2Colors.Add(7, "#00587F");
            _channel2Colors.Add(8, "#0BC582");
            _channel2Colors.Add(9, "#FEB8C8");
            _channel2Colors.Add(10, "#9E8317");
            _channel2Colors.Add(11, "#0319CF");
            _channel2Colors.Add(12, "#847D81");
            _channel2Colors.Add(13, "#58018B");
            _channel2Colors.Add(14, "#B70639");
            _channel2Colors.Add(15, "#703B01");
            _channel2Colors.Add(32, "#F7F1DF");
            _channel2Colors.Add(36, "#D0F0D0");
            _channel2Colors.Add(40, "#4AFEFA");
            _channel2Colors.Add(44, "#FCB164");
            _channel2Colors.Add(48, "#2EBFA5");
            _channel2Colors.Add(52, "#F26157");
            _channel2Colors.Add(56, "#53495F");
            _channel2Colors.Add(60, "#F95475");
            _channel2Colors.Add(64, "#61FC03");
            _channel2Colors.Add(68, "#5D9608");
            _channel2Colors.Add(96, "#DE98FD");
            _channel2Colors.Add(100, "#98A088");
            _channel2Colors.Add(104, "#4F584E");
            _channel2Colors.Add(108, "#248AD0");
            _channel2Colors.Add(112, "#5C5300");
            _channel2Colors.Add(116, "#9F6551");
            _channel2Colors.Add(120, "#BCFEC6");
            _channel2Colors.Add(124, "#932C70");
            _channel2Colors.Add(128, "#2B1B04");
            _channel2Colors.Add(132, "#B5AFC4");
            _channel2Colors.Add(136, "#D4C67A");
            _channel2Colors.Add(140, "#AE7AA1");
            _channel2Colors.Add(144, "#C2A393");
            _channel2Colors.Add(149, "#0232FD");
            _channel2Colors.Add(153, "#6A3A35");
            _channel2Colors.Add(157, "#BA6801");
            _channel2Colors.Add(161, "#168E5C");
            _channel2Colors.Add(165, "#16C0D0");
            _channel2Colors.Add(StaticDashboardFields.UNKNOWN_CHANNEL, "#FC0202");
        }
    }
}
