/*
 * Counts associated clients per BSsid and feeds those counts to the base dashboard chart. The
 * clients counted are those whose current status points at a product licensed for the client
 * feature in the current group. Each of the three subscribed signals runs the same refresh, which
 * rebuilds _chartItems and _total. GetChartTitle then reads _total. Clicking a slice replaces the
 * stored display filters with one BSsid filter and publishes DisplayFilterUpdatedWebAssemblySignal
 * so that other listeners can react.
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
    public class AssociatedClientPerBSsidChartComponent : BaseDashboardChartComponent,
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
        /// Each handler calls the refresh with its default, so the data is reloaded and the
        /// component re-renders.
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

        protected override async void HandleDataSelection(SelectedData<DashboardChartItem> selectedData)
        {
            // Existing filters are removed first, so that after a click the store holds only the
            // filter for the clicked slice.
            await _localStoreService.RemoveDisplayFiltersAsync();
            // The filter value is the Id of the first item in the clicked point, which is either a
            // BSsid or the localized "Unknown" text, and null if the point has no items.
            await _localStoreService.AddDisplayFilterAsync("AssociatedClientBSsidFilterTag", selectedData.DataPoint.Items.FirstOrDefault()?.Id);
            _signalManager.PublishWebAssemblySignal(new DisplayFilterUpdatedWebAssemblySignal());
        }

        protected override async Task RefreshChartItemsAsync(bool mustUpdateRender = true)
        {
            IEnumerable<ProductDTO> licensedProducts = await _productService.GetCurrentGroupedLicensedProductsAsync(ELicensedFeature.Client);
            IEnumerable<string> productIds = licensedProducts.Select(p => p.Id);
            // Clients with no CurrentStatus are dropped here, which lets the grouping below read
            // CurrentStatus without a null check.
            List<AssociatedClientDTO> items = (await _associatedClientService.GetFilteredItemsAsync(ac => ac.CurrentStatus != null && productIds.Contains(ac.CurrentStatus.ProductId))).ToList();

            _total = items.Count();

            _chartItems.Clear();

            // A null BSsid falls into the localized "Unknown" group. For example, clients with
            // BSsids A, A and null give A with a count of 2 and "Unknown" with a count of 1,
            // sorted by name.
            if (_total > 0)
                _chartItems.AddRange(items.GroupBy(ac => ac.CurrentStatus.BSsid ?? _localize["Unknown"].Value)
                                .Select(acg =>
                                    new DashboardChartItem()
                                    {
                                        Id = acg.Key,
                                        Name = acg.Key ?? "",
                                        Count = acg.Count()
                                    })
                                .OrderBy(chart => chart.Name));

            // The flag is cleared after every rebuild of the chart items.
            _areLastReceivedDataDisplayed = false;

            // Callers pass false when they render by other means and only need the data rebuilt.
            if (mustUpdateRender)
                StateHasChanged();
        }

        protected override string GetChartTitle()
        {
            // The whole formatted text, including the count, is used as the resource key, so when
            // no resource matches, the localizer returns that text unchanged.
            return _localize[$"{DashboardSetting.Title} - {_total} Client(s)"];
        }

        protected override string GetChartName()
        {
            return _localize["Clients"];
        }

        #endregion override methods
    }
}
