/*
 * Feeds a dashboard chart with how many products in the current group hold each supported license
 * level, and turns a click on a slice into a display filter. Product, group-association and
 * current-group signals each rebuild the items through RefreshChartItemsAsync. That method fills
 * the _chartItems and _total fields read by the base chart.
 */
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using ApexCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.DashboardChartComponents
{
    public class ProductLicenseLevelChartComponent : BaseDashboardChartComponent, IListener<ProductUpdatedWebAssemblySignal>, IListener<GroupProductAssociationUpdatedWebAssemblySignal>, IListener<CurrentGroupChangedWebAssemblySignal>
    {
        [Inject] private LocalStoreService _localStoreService { get; set; } = default!;
        [Inject] private ProductService _productService { get; set; } = default!;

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

        /// <summary>
        /// The clicked item's Id holds the license level's description text, which is mapped back
        /// to the enum. Existing display filters are removed first so the new filter stands alone.
        /// The published signal tells listeners to reapply filters. An empty or missing Id does
        /// nothing.
        /// </summary>
        protected override async void HandleDataSelection(SelectedData<DashboardChartItem> selectedData)
        {
            string? itemId = selectedData.DataPoint.Items?.FirstOrDefault()?.Id;
            if(!string.IsNullOrEmpty(itemId))
            {
                ELicenseLevel selectLicenseLevel = itemId.GetValueFromDescription<ELicenseLevel>();

                await _localStoreService.RemoveDisplayFiltersAsync();

                // Add product license level filter tag
                await _localStoreService.AddDisplayFilterAsync("ProductLicenseLevelFilterTag", ((int)selectLicenseLevel).ToString());

                _signalManager.PublishWebAssemblySignal(new DisplayFilterUpdatedWebAssemblySignal());
            }
        }

        /// <summary>
        /// With zero products the item list stays empty. Otherwise one item is added per supported
        /// level, in the order the deployment manager returns them, including levels with a count
        /// of zero. For example, 10 products split 7 and 3 over three supported levels give counts
        /// 7, 3 and 0. Passing false skips the render request.
        /// </summary>
        protected override async Task RefreshChartItemsAsync(bool mustUpdateRender = true)
        {
            // Get current product list
            ProductDTO[] products = await _productService.GetCurrentGroupedProductsAsync();
            _total = products.Count();

            // Clear data and update data
            _chartItems.Clear();
            if (_total > 0)
            {
                foreach (ELicenseLevel level in _deploymentManager.GetSupportedLicenseLevels())
                {
                    int count = products.Count(p => p.CurrentLicense.Level == level);
                    _chartItems.Add(new DashboardChartItem()
                    {
                        Id = level.GetDescription(),
                        Name = _localize[level.GetDescription() ?? ""].Value,
                        Count = count,
                        Color = Allanor.WaveManager.Client.Components.LicenseComponents.LicenseTools.GetLicenseLevelColor(level)
                    });
                }
            }

            // Display new data
            _areLastReceivedDataDisplayed = false;
            if (mustUpdateRender)
            {
                StateHasChanged();
            }
        }

        protected override string GetChartTitle()
        {
            return _localize[$"{DashboardSetting.Title} - {_total} Product(s)"];
        }

        protected override string GetChartName()
        {
            return _localize["Product License Levels"];
        }
    }
}
