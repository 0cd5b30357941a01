/*
 * Feeds a dashboard chart with how many wireless interfaces play each of three roles: access
 * point, client and mesh. It counts interfaces in the current group's products that are licensed
 * for the clients and access points feature. Product, group-association and current-group signals
 * rebuild the items through RefreshChartItemsAsync, which fills the _chartItems and _total fields
 * read by the base chart. Clicking a slice replaces the display filters with a role filter.
 */
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.Tools;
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
    public class ProductWiFiRoleChartComponent : BaseDashboardChartComponent, IListener<ProductUpdatedWebAssemblySignal>, IListener<GroupProductAssociationUpdatedWebAssemblySignal>, IListener<CurrentGroupChangedWebAssemblySignal>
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
        /// The slice Id is the role's description text, which is mapped back to EWirelessRole.
        /// After earlier filters are cleared, the role is stored as its integer value. An empty Id
        /// does nothing.
        /// </summary>
        protected override async void HandleDataSelection(SelectedData<DashboardChartItem> selectedData)
        {
            string? itemId = selectedData.DataPoint.Items?.FirstOrDefault()?.Id;
            if(!string.IsNullOrEmpty(itemId))
            {
                EWirelessRole selectProductRole = itemId.GetValueFromDescription<EWirelessRole>();

                await _localStoreService.RemoveDisplayFiltersAsync();

                // Add product role filter tag
                await _localStoreService.AddDisplayFilterAsync("ProductRoleFilterTag", ((int)selectProductRole).ToString());

                _signalManager.PublishWebAssemblySignal(new DisplayFilterUpdatedWebAssemblySignal());
            }
        }

        protected override async Task RefreshChartItemsAsync(bool mustUpdateRender = true)
        {
            // Get current product list
            var products = await _productService.GetCurrentGroupedLicensedProductsAsync(ELicensedFeature.UseClientsAPs);
            // The total counts interfaces, not products: each product adds its access point,
            // client and mesh interface numbers. For example, one product with 2, 1, 0 and another
            // with 0, 0, 3 give a total of 6.
            _total = products.Select(p => p.AccessPointWirelessInterfacesNumber + p.ClientWirelessInterfacesNumber + p.MeshWirelessInterfacesNumber).Sum();

            // Clear data and update data
            _chartItems.Clear();
            // Unlike the state and license charts, a role with a zero count gets no item. With the
            // example above the chart shows access point 2, client 1 and mesh 3. A group with only
            // mesh interfaces would show a single slice.
            if(_total > 0)
            {
                // Add access point roles interface count
                int accessPointRoleInterfaceCount = products.Select(p => p.AccessPointWirelessInterfacesNumber).Sum();
                if(accessPointRoleInterfaceCount > 0)
                {
                    _chartItems.Add(new DashboardChartItem()
                    {
                        Id = EWirelessRole.AccessPoint.GetDescription(),
                        Name = _localize[EWirelessRole.AccessPoint.GetDescription() ?? ""].Value,
                        Count = accessPointRoleInterfaceCount,
                        Color = GetRoleColor(EWirelessRole.AccessPoint)
                    });
                }

                // Add Client roles interface count
                int clientRoleInterfaceCount = products.Select(p => p.ClientWirelessInterfacesNumber).Sum();
                if (clientRoleInterfaceCount > 0)
                {
                    _chartItems.Add(new DashboardChartItem()
                    {
                        Id = EWirelessRole.Client.GetDescription(),
                        Name = _localize[EWirelessRole.Client.GetDescription() ?? ""].Value,
                        Count = clientRoleInterfaceCount,
                        Color = GetRoleColor(EWirelessRole.Client)
                    });
                }

                // Add Mesh roles interface count
                int meshRoleInterfaceCount = products.Select(p => p.MeshWirelessInterfacesNumber).Sum();
                if (meshRoleInterfaceCount > 0)
                {
                    _chartItems.Add(new DashboardChartItem()
                    {
                        Id = EWirelessRole.Mesh.GetDescription(),
                        Name = _localize[EWirelessRole.Mesh.GetDescription() ?? ""].Value,
                        Count = meshRoleInterfaceCount,
                        Color = GetRoleColor(EWirelessRole.Mesh)
                    });
                }
            }
            
            // Display new data
            _areLastReceivedDataDisplayed = false;
            // Passing false rebuilds the items without requesting a render.
            if (mustUpdateRender)
            {
                StateHasChanged();
            }
        }

        /// <summary>
        /// Maps each role to a fixed color string. Only the access point, client and mesh branches
        /// are reached from this class, and any other role gets the fallback value.
        /// </summary>
        private string GetRoleColor(EWirelessRole role)
        {
            return role switch
            {
                EWirelessRole.AccessPoint => "#0000FF",
                EWirelessRole.AccessPointVAP => "#00005c",
                EWirelessRole.Client => "#0da49e",
                EWirelessRole.Mesh => "#CED8F6",
                EWirelessRole.WorkGroupBridge => "#ffe599",
                _ => "808080"
            };
        }

        protected override string GetChartTitle()
        {
            // The title shows the interface total from the last refresh, labelled as roles.
            return _localize[$"{DashboardSetting.Title} - {_total} Role(s)"];
        }

        protected override string GetChartName()
        {
            return _localize["Roles"];
        }
    }
}
