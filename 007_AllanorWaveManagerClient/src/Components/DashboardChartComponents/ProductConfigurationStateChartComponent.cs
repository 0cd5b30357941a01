/*
 * Charts how the current group's licensed products spread over configuration states, with one item
 * for each state except NotDefined, coloured from the client settings. Five signals, about
 * products, product status, group membership, the current group and client settings, each trigger
 * a full refresh with a re-render. A click on a state maps the item's Id back to the enum value
 * and stores it as the only display filter, then announces that the filters changed.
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

namespace Allanor.WaveManager.Client.Components.DashboardChartComponents
{
    public class ProductConfigurationStateChartComponent : BaseDashboardChartComponent,
        IListener<ProductUpdatedWebAssemblySignal>,
        IListener<ProductStatusUpdatedWebAssemblySignal>,
        IListener<GroupProductAssociationUpdatedWebAssemblySignal>,
        IListener<CurrentGroupChangedWebAssemblySignal>,
        IListener<Shared.SignalR.WebAssemblySignals.ClientSettingUpdatedWebAssemblySignal>
    {
        [Inject] private LocalStoreService _localStoreService { get; set; }
        [Inject] private ProductService _productService { get; set; }
        [Inject] private ClientSettingService _clientSettingService { get; set; }

        #region Signal Handlers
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
        public async void Handle(Shared.SignalR.WebAssemblySignals.ClientSettingUpdatedWebAssemblySignal obj)
        {
            await RefreshChartItemsAsync();
        }
        #endregion
        #region Virtual Methods
        /// <summary>
        /// The item Id holds the state's unlocalized description, so GetValueFromDescription can
        /// turn it back into the enum whatever the display language is. The filter stores the
        /// enum's integer value as text.
        /// </summary>
        protected override async void HandleDataSelection(SelectedData<DashboardChartItem> selectedData)
        {
            string productStateStr = selectedData.DataPoint.Items.FirstOrDefault()?.Id;
            // An empty or missing Id stores no filter and sends no signal.
            if(!string.IsNullOrEmpty(productStateStr))
            {
                EProductConfigurationState selectProductState = productStateStr.GetValueFromDescription<EProductConfigurationState>();
                await _localStoreService.RemoveDisplayFiltersAsync();
                await _localStoreService.AddDisplayFilterAsync("ProductConfigurationStateFilterTag", ((int)selectProductState).ToString());

                _signalManager.PublishWebAssemblySignal(new DisplayFilterUpdatedWebAssemblySignal());
            }
        }
        #endregion
        #region Refresh methods
        protected override async Task RefreshChartItemsAsync(bool mustUpdateRender = true)
        {
            // The client settings are fetched first because each state's colour comes from them.
            ClientSettingDTO currentClientSettingDTO = await _clientSettingService.GetCurrentItemAsync();

            // Products whose main configuration state is NotDefined are left out of both the total
            // and the items.
            IEnumerable<Shared.DTO.NetworkItems.ProductDTO> currentGroupLicensedProductDTOs = (await _productService.GetCurrentGroupedLicensedProductsAsync(ELicensedFeature.HANDLE_PRODUCT_CONFIGURATION_STATE)).Where(p => p.CurrentStatus.ConfigurationStates.GetMainConfigurationState() != EProductConfigurationState.NotDefined);
            _total = currentGroupLicensedProductDTOs.Count();

            _chartItems.Clear();
            if (_total > 0)
            {
                // Every enum value except NotDefined yields an item, including states with no
                // products, and each state re-scans the filtered products. For example, three
                // products in states A, A and B, plus a further state C, give A 2, B 1 and C 0,
                // for a total of 3.
                foreach (EProductConfigurationState state in Enum.GetValues(typeof(EProductConfigurationState)))
                {
                    if (state != EProductConfigurationState.NotDefined)
                    {
                        int numberProductInState = currentGroupLicensedProductDTOs.Count(p => p.CurrentStatus.ConfigurationStates.GetMainConfigurationState() == state);

                        // Name is the localized description, while Id keeps the raw description
                        // that HandleDataSelection decodes.
                        _chartItems.Add(new DashboardChartItem{ Id = state.GetDescription(),
                            Name = _localize[state.GetDescription() ?? ""].Value,    
                            Count = numberProductInState,
                            Color = ClientSettingService.GetProductConfigurationStateColor(currentClientSettingDTO, state)});
                    }
                }
            }

            // Clearing this flag makes the next OnAfterRenderAsync push the rebuilt items to the
            // chart.
            _areLastReceivedDataDisplayed = false;

            if (mustUpdateRender)
            {
                StateHasChanged();
            }
        }
        /// <summary>
        /// As in the other charts, the localizer key includes the title and the current total.
        /// </summary>
        protected override string GetChartTitle()
        {
            return _localize[$"{DashboardSetting.Title} - {_total} Product(s)"].Value;
        }
        protected override string GetChartName()
        {
            return _localize["Product Configurations"].Value;
        }
    }
    #endregion
}
