/*
 * Feeds a dashboard chart with how many products in the current group that are licensed for
 * product-state handling sit in each known state. A click on a slice becomes a display filter.
 * Product, status, group-association, current-group and client-setting signals each rebuild the
 * items. The client-setting signal matters because slice colors come from those settings.
 * RefreshChartItemsAsync fills the _chartItems and _total fields read by the base chart.
 */
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using ApexCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.DashboardChartComponents
{
    public class ProductStateChartComponent : BaseDashboardChartComponent, IListener<ProductUpdatedWebAssemblySignal>, IListener<ProductStatusUpdatedWebAssemblySignal>, IListener<GroupProductAssociationUpdatedWebAssemblySignal>, IListener<CurrentGroupChangedWebAssemblySignal>, IListener<ClientSettingUpdatedWebAssemblySignal>
    {
        [Inject] private LocalStoreService _localStoreService { get; set; } = default!;
        [Inject] private ProductService _productService { get; set; } = default!;
        [Inject] private ClientSettingService _clientSettingService { get; set; } = default!;

        public async void Handle(ProductUpdatedWebAssemblySignal obj)
        {
            await RefreshChartItemsAsync();
        }

        public async void Handle(ProductStatusUpdatedWebAssemblySignal obj)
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

        public async void Handle(ClientSettingUpdatedWebAssemblySignal obj)
        {
            await RefreshChartItemsAsync();
        }

        /// <summary>
        /// The clicked item's Id is the state's description text, which is mapped back to
        /// EProductState. Earlier display filters are removed so this state filter is the only one,
        /// then listeners are told to reapply filters. An empty Id does nothing.
        /// </summary>
        protected override async void HandleDataSelection(SelectedData<DashboardChartItem> selectedData)
        {
            string? itemId = selectedData.DataPoint.Items?.FirstOrDefault()?.Id;
            if(!string.IsNullOrEmpty(itemId))
            {
                EProductState selectProductState = itemId.GetValueFromDescription<EProductState>();

                await _localStoreService.RemoveDisplayFiltersAsync();

                // Add product state filter tag
                await _localStoreService.AddDisplayFilterAsync("ProductStateFilterTag", ((int)selectProductState).ToString());

                _signalManager.PublishWebAssemblySignal(new DisplayFilterUpdatedWebAssemblySignal());     
            }
        }

        protected override async Task RefreshChartItemsAsync(bool mustUpdateRender = true)
        {
            // Get client settings
            ClientSettingDTO currentClientSettingDTO = await _clientSettingService.GetCurrentItemAsync();

            // Get current product list
            var products = (await _productService.GetCurrentGroupedLicensedProductsAsync(ELicensedFeature.HANDLE_PRODUCT_STATE)).Where(p => p.CurrentStatus.State != EProductState.PSU_Unknown);
            // Products in PSU_Unknown are excluded before counting, so 6 licensed products with 1
            // unknown give a total of 5. The query is lazy, so each Count call re-runs the filter
            // over the fetched array.
            _total = products.Count();

            // Clear data and update data
            _chartItems.Clear();
            if(_total > 0)
            {
                // Each enum state except PSU_Unknown gets an item, in declaration order, even when
                // its count is zero. The unknown state is skipped because no counted product can
                // be in it.
                foreach (EProductState state in Enum.GetValues(typeof(EProductState)))
                {
                    if(state != EProductState.PSU_Unknown)
                    {
                        int count = products.Count(p => p.CurrentStatus.State == state);
                        _chartItems.Add(new DashboardChartItem()
                        {
                            Id = state.GetDescription(),
                            Name = _localize[state.GetDescription() ?? ""].Value,
                            Count = count,
                            Color = ClientSettingService.GetProductStateColor(currentClientSettingDTO, state)
                        });
                    }
                }
            }

            // Display new data
            _areLastReceivedDataDisplayed = false;
            // Callers passing false get the items rebuilt without a render request.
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
            return _localize["Product States"];
        }
    }
}
