/*
 * Counts associated clients per radio channel and feeds those counts to the base dashboard chart.
 * The clients counted are those whose current status points at a product licensed for the client
 * feature in the current group. A fixed channel-to-colour table is built in OnInitialized, and
 * every refresh reads it to colour each slice. The auto channel is shown under the localized
 * "Auto" label. A click on that slice maps the label back to the numeric AUTO_CHANNEL value before
 * the display filter is stored and DisplayFilterUpdatedWebAssemblySignal is published. All three
 * subscribed signals run the same refresh.
 */
using ApexCharts;
using Allanor.WaveManager.Client.Extensions;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.DashboardChartComponents
{
    public class AssociatedClientPerChannelChartComponent : BaseDashboardChartComponent,
        IListener<AssociatedClientUpdatedWebAssemblySignal>,
        IListener,
        IListener<GroupProductAssociationUpdatedWebAssemblySignal>,
        IListener<CurrentGroupChangedWebAssemblySignal>
    {
        #region injections

        [Inject] private LocalStoreService _localStoreService { get; set; }

        [Inject] private ProductService _productService { get; set; }

        [Inject] private AssociatedClientService _associatedClientService { get; set; }

        #endregion injections

        #region event callbacks methods

        /// <summary>
        /// Each handler reloads the data and re-renders through the default argument of the
        /// refresh.
        /// </summary>
        public async void Handle(AssociatedClientUpdatedWebAssemblySignal obj)
        {
            await RefreshChartItemsAsync();
        }

        public async void Handle(GroupProductAssociationUpdatedWebAssemblySignal signal)
        {
            await RefreshChartItemsAsync();
        }

        public async void Handle(CurrentGroupChangedWebAssemblySignal signal)
        {
            await RefreshChartItemsAsync();
        }

        #endregion event callbacks methods

        #region override methods

        protected override void OnInitialized()
        {
            // The colour table must be filled before any refresh runs, because the refresh indexes
            // it directly for the fallback colour.
            InitChannelColors();
        }

        protected override async void HandleDataSelection(SelectedData<DashboardChartItem> selectedData)
        {
            await _localStoreService.RemoveDisplayFiltersAsync();
            // The chart Id for the auto channel is the localized label, so it is compared with
            // "Auto" and stored as AUTO_CHANNEL's number as text. For example, a click on slice
            // "6" stores "6", while a click on "Auto" stores the sentinel number.
            await _localStoreService.AddDisplayFilterAsync("AssociatedClientChannelFilterTag", selectedData.DataPoint.Items.FirstOrDefault()?.Id == _localize["Auto"].Value ? StaticDashboardFields.AUTO_CHANNEL.ToString() : selectedData.DataPoint.Items.FirstOrDefault()?.Id);
            _signalManager.PublishWebAssemblySignal(new DisplayFilterUpdatedWebAssemblySignal());
        }

        protected override async Task RefreshChartItemsAsync(bool mustUpdateRender = true)
        {
            IEnumerable<ProductDTO> licensedProducts = await _productService.GetCurrentGroupedLicensedProductsAsync(ELicensedFeature.Client);
            IEnumerable<string> productIds = licensedProducts.Select(p => p.Id);
            // Clients without a CurrentStatus are excluded, so the grouping can read Channel
            // directly.
            List<AssociatedClientDTO> items = (await _associatedClientService.GetFilteredItemsAsync(ac => ac.CurrentStatus != null && productIds.Contains(ac.CurrentStatus.ProductId))).ToList();

            _total = items.Count();

            _chartItems.Clear();

            // The slices are sorted by their name text, not by number, so "100" comes before "36"
            // and "6".
            if (_total > 0)
                _chartItems.AddRange(items.GroupBy(ac => ac.CurrentStatus.Channel)
                                .Select(acg => new DashboardChartItem()
                                {
                                    Id = acg.Key != StaticDashboardFields.AUTO_CHANNEL ? acg.Key.ToString() : _localize["Auto"].Value,
                                    Name = acg.Key != StaticDashboardFields.AUTO_CHANNEL ? acg.Key.ToString() : (_localize["Auto"].Value ?? ""),
                                    Count = acg.Count(),
                                    Color = _channel2Colors.TryGetValue(acg.Key, out string color) ? color : _channel2Colors[StaticDashboardFields.UNKNOWN_CHANNEL]
                                }).OrderBy(chart => chart.Name));

            // The flag is cleared after every rebuild of the chart items.
            _areLastReceivedDataDisplayed = false;

            if (mustUpdateRender)
                StateHasChanged();
        }

        protected override string GetChartTitle()
        {
            // The formatted title with the count is the resource key, so an unmatched key comes
            // back as that same text.
            return _localize[$"{DashboardSetting.Title} - {_total} Client(s)"];
        }

        protected override string GetChartName()
        {
            return _localize["Clients"];
        }

        #endregion override methods

        #region methods

        /// <summary>
        /// Keys are channel numbers plus the two sentinel values AUTO_CHANNEL and UNKNOWN_CHANNEL.
        /// The field is filled only by InitChannelColors.
        /// </summary>
        private Dictionary<int, string> _channel2Colors = new Dictionary<int, string>();

        /// <summary>
        /// Initialise les couples { channel, color } associés aux channels 2.4 et 5 exploités.
        /// Les couleurs sont choisies de façon à être aussi distinctes que possibles.
        /// </summary>
        public void InitChannelColors()
        {
            // Clearing first lets the method run more than once, since Add throws on a key that is
            // already present. For the same reason, the two sentinels must not equal any channel
            // number listed below.
            _channel2Colors.Clear();
            _channel2Colors.Add(StaticDashboardFields.AUTO_CHANNEL, "#5C5C5C");  // grey
            _channel2Colors.Add(1, "#9BC4E5");  // light blue
            _channel2Colors.Add(2, "#310106");  // indigo
            _channel2Colors.Add(3, "#04640D");  // dark green
            _channel2Colors.Add(4, "#FEFB0A");  // yellow
            _channel2Colors.Add(5, "#89BD9E");  // sage
            _channel2Colors.Add(6, "#E115C0");  // magenta
            _channel2Colors.Add(7, "#00587F");  // lagoon
            _channel2Colors.Add(8, "#0BC582");  // sea green
            _channel2Colors.Add(9, "#FEB8C8");  //pink
            _channel2Colors.Add(10, "#9E8317");  // olive green
            _channel2Colors.Add(11, "#0319CF");  // dark blue
            _channel2Colors.Add(12, "#847D81");  // grey grogne
            _channel2Colors.Add(13, "#58018B");  // purple
            _channel2Colors.Add(14, "#B70639");  // blood red
            _channel2Colors.Add(15, "#703B01");  // brown

            // From here the keys step by four, so channels between them fall back to the unknown
            // colour.
            _channel2Colors.Add(32, "#F7F1DF");  // beige
            _channel2Colors.Add(36, "#D0F0D0");  // green pale
            _channel2Colors.Add(40, "#4AFEFA");  // cyan
            _channel2Colors.Add(44, "#FCB164");  // apricot
            _channel2Colors.Add(48, "#2EBFA5");  // aqua green
            _channel2Colors.Add(52, "#F26157");  // coral
            _channel2Colors.Add(56, "#53495F");  // violet
            _channel2Colors.Add(60, "#F95475");  // rasberry
            _channel2Colors.Add(64, "#61FC03");  // fluorine
            _channel2Colors.Add(68, "#5D9608");  // laurel
            _channel2Colors.Add(96, "#DE98FD");  // mauve

            _channel2Colors.Add(100, "#98A088");  // moss
            _channel2Colors.Add(104, "#4F584E");  // grey abysme
            _channel2Colors.Add(108, "#248AD0");  // another blue
            _channel2Colors.Add(112, "#5C5300");  // ocre
            _channel2Colors.Add(116, "#9F6551");  // brick
            _channel2Colors.Add(120, "#BCFEC6");  // green light
            _channel2Colors.Add(124, "#932C70");  // dark burgine
            _channel2Colors.Add(128, "#2B1B04");  // wenge
            _channel2Colors.Add(132, "#B5AFC4");  // purple grey
            _channel2Colors.Add(136, "#D4C67A");  // gold
            _channel2Colors.Add(140, "#AE7AA1");  // palatinat
            _channel2Colors.Add(144, "#C2A393");  // beige tan

            // This last run steps by four from 149 to 165, with its own offset from the runs
            // above.
            _channel2Colors.Add(149, "#0232FD");  // electric blue
            _channel2Colors.Add(153, "#6A3A35");  // spicy paprika
            _channel2Colors.Add(157, "#BA6801");  // topaz
            _channel2Colors.Add(161, "#168E5C");  // emeraud
            _channel2Colors.Add(165, "#16C0D0");  // pacific blue

            // This entry must stay, because RefreshChartItemsAsync reads it with the indexer and
            // would throw KeyNotFoundException without it.
            _channel2Colors.Add(StaticDashboardFields.UNKNOWN_CHANNEL, "#FC0202");  // red
        }

        #endregion methods
    }
}
