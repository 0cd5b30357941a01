/*
 * Charts the current group's products by firmware version, with one item for each distinct
 * version. It rebuilds its items whenever a product, the group-product association or the current
 * group changes. A click on a version replaces the stored display filters with a single
 * firmware-version filter and announces that the filters changed.
 */
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using ApexCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.DashboardChartComponents
{
    public class FirmwareVersionChartComponent : BaseDashboardChartComponent,
        IListener<ProductUpdatedWebAssemblySignal>,
        IListener<GroupProductAssociationUpdatedWebAssemblySignal>,
        IListener<CurrentGroupChangedWebAssemblySignal>
    {
        [Inject] private LocalStoreService _localStoreService { get; set; }
        [Inject] private ProductService _productService { get; set; }

        #region Signal Handlers
        public async void Handle(ProductUpdatedWebAssemblySignal obj)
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

        #endregion
        #region Virtual Methods
        /// <summary>
        /// The first item Id of the clicked point is the firmware version string itself. Old
        /// filters are removed before the new one is stored, and the signal is sent only after both
        /// awaits complete.
        /// </summary>
        protected override async void HandleDataSelection(SelectedData<DashboardChartItem> selectedData)
        {
            await _localStoreService.RemoveDisplayFiltersAsync();
            await _localStoreService.AddDisplayFilterAsync("ProductFirmwareVersionFilterTag", selectedData.DataPoint.Items.FirstOrDefault()?.Id);

            _signalManager.PublishWebAssemblySignal(new DisplayFilterUpdatedWebAssemblySignal());
        }
        #endregion
        #region Refresh methods
        protected override async Task RefreshChartItemsAsync(bool mustUpdateRender = true)
        {
            // Only products licensed for firmware identification that have a non-empty firmware
            // version are counted.
            IEnumerable<ProductDTO> currentGroupLicensedProductDTOs = (await _productService.GetCurrentGroupedLicensedProductsAsync(ELicensedFeature.FirmwareIdentification)).Where(p => !string.IsNullOrEmpty(p.FirmwareVersion));
            _total = currentGroupLicensedProductDTOs.Count();

            _chartItems.Clear();
            if (_total > 0)
            {
                // Groups the products by version and sorts the groups by name. For example,
                // versions 1.2, 2.0 and 1.2 give 1.2 with Count 2 and 2.0 with Count 1, for a
                // total of 3. No Color is set on these items.
                _chartItems.AddRange(currentGroupLicensedProductDTOs.GroupBy(p => p.FirmwareVersion)
                    .Select(pg => new DashboardChartItem { Id = pg.Key, Name = pg.Key ?? "", Count = pg.Count() })
                    .OrderBy(chart => chart.Name));
            }

            _areLastReceivedDataDisplayed = false;

            if (mustUpdateRender)
            {
                StateHasChanged();
            }
        }
        /// <summary>
        /// The title, with the current total already filled in, is used as the localizer key, so
        /// the key changes whenever the total changes.
        /// </summary>
        protected override string GetChartTitle()
        {
            return _localize[$"{DashboardSetting.Title} - {_total} Product(s)"].Value;
        }
        protected override string GetChartName()
        {
            return _localize["Product Firmware Versions"].Value;
        }
        #endregion
    }
}
