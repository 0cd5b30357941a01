using Allanor.WaveManager.Client.Extensions;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;

namespace Allanor.WaveManager.Client.Components.DashboardChartComponents
{
    /// <summary>
    /// Counts functions per role for the current product group; clicking a slice filters the device
    /// list by that role and opens the home page.
    /// </summary>
    public class RoleChartComponent : BaseDashboardChartComponent,
        IListener<FunctionUpdatedWebAssemblySignal>,
        IListener<CurrentGroupChangedWebAssemblySignal>
    {
        #region Injections

        #region Properties

        /// <summary>
        /// Injection of LocalStoreservice
        /// </summary>
        [Inject]
        private LocalStoreService _localStoreService { get; set; } = null!;

        /// <summary>
        /// Injection of navigation manager
        /// </summary>
        [Inject]
        private NavigationManager _navigationManager { get; set; } = null!;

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

        #region Methods

        /// <summary>
        /// Handle function updated web assembly signal
        /// </summary>
        /// <param name="obj"></param>
        public void Handle(FunctionUpdatedWebAssemblySignal obj)
        {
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
        protected override async void HandleDataSelection(ApexCharts.SelectedData<DashboardChartItem> selectedData)
        {
            // get selected role
            var selectedDataName = selectedData.DataPoint.Items.FirstOrDefault()?.Name;
            // A selection with no named data point changes no filters and does not navigate.
            if (!string.IsNullOrEmpty(selectedDataName))
            {
                // The name shown is the localized description, so the role is found by comparing
                // it with each role's localized description.
                var selectProductRole = Enum.GetValues(typeof(ETypeRole)).Cast<ETypeRole>()
                    .First(r => _localize[r.GetDescription() ?? ""].Value == selectedDataName);

                // Earlier filters are removed first so that the role filter is the only one
                // applied; the filter value is the numeric enum value stored as a string.
                await _localStoreService.RemoveDisplayFiltersAsync();
                await _localStoreService.AddDisplayFilterAsync("ProductRoleFilterTag", ((int)selectProductRole).ToString());

                // Listeners are told about the new filter before navigation, so the device list
                // can pick it up.
                _signalManager.PublishWebAssemblySignal<DisplayFilterUpdatedWebAssemblySignal>(new DisplayFilterUpdatedWebAssemblySignal());

                // Navigate to home page
                _navigationManager.NavigateTo("/", forceLoad: false, replace: false);
            }
        }

        /// <summary>
        /// Refresh product chart items
        /// </summary>
        /// <returns></returns>
        protected override async Task RefreshChartItemsAsync(bool mustUpdateRender = true)
        {
            // get current grouped products
            var currentProducts = await _productService.GetCurrentGroupedProductsAsync();
            var productIds = currentProducts.Select(p => p.Id);
            var filteredElements =
                (await _elementService.GetFilteredItemsAsync(element => productIds.Contains(element.ProductId))).ToList();
            var functionIds = filteredElements.Select(e => e.Id);
            // get chart items
            var filteredFunctions =
                (await _functionService.GetFilteredItemsAsync(function => functionIds.Contains(function.ElementId))).ToList();
            // keep total and check it's not 0
            _total = filteredFunctions.Count();
            // _total counts functions, not roles; with zero functions the chart is left empty.
            _chartItems.Clear();
            if (_total != 0)
            {
                // Every enum role gets an item, including roles with a count of zero, so the set
                // of slices stays the same between refreshes.
                foreach (var role in Enum.GetValues(typeof(ETypeRole)).Cast<ETypeRole>())
                {
                    _chartItems.Add(new DashboardChartItem
                    {
                        Name = _localize[role.GetDescription() ?? ""].Value,
                        Count = filteredFunctions.Count(f => f.Role == role),
                        Color = GetRoleColor(role)
                    });
                }
            }
            _isUpdated = false;
            _areLastReceivedDataDisplayed = false;
            StateHasChanged();
        }

        /// <summary>
        /// Each known role has a fixed color, so a role keeps the same color on every chart
        /// refresh.
        /// </summary>
        private string GetRoleColor(ETypeRole role)
        {
            switch (role)
            {
                case ETypeRole.Station:
                    return "#0000FF";
                case ETypeRole.StationShared:
                    return "#0B0B61";
                case ETypeRole.AccessPoint:
                    return "#088A85";
                case ETypeRole.SensorBridge:
                    return "#CED8F6";
                case ETypeRole.Relay:
                    return "#E0F8E6";
                case ETypeRole.Sensor:
                    return "#CEF6F5";
                default:
                    return "#808080"; // Default color grey
            }
        }

        /// <summary>
        /// Override get chart title function.
        /// </summary>
        /// <returns></returns>
        protected override string GetChartTitle()
        {
            if (IsExpanded)
            {
                // The number in the title is the function count held in _total, although the label
                // says roles.
                return _localize[$"{_total} roles"].Value;
            }
            else
            {
                return _localize[$"{DashboardSetting.Title} - {_total} roles"].Value;
            }
        }

        /// <summary>
        /// Override get chart name function
        /// </summary>
        /// <returns></returns>
        protected override string GetChartName() => _localize["Role(s)"].Value;

        #endregion 
    }
}
