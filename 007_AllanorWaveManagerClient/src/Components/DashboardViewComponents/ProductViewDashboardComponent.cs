/*
 * Dashboard view for settings whose type maps to the Product view. It reloads them sorted by
 * OrderNumber and maps each setting type to a specific chart component. Each chart receives its
 * setting plus select and drop callbacks that route into the base class's drag-and-drop
 * reordering.
 */
using Allanor.WaveManager.Client.Components.DashboardChartComponents;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Components;

namespace Allanor.WaveManager.Client.Components.DashboardViewComponents
{
    public class ProductViewDashboardComponent : BaseViewDashboardComponent
    {
        protected override async Task RefreshDashboardSettings(bool mustUpdateRender = true)
        {
            // Clears the drag state so that a drop after a reload cannot pair with an item from
            // the old list.
            _selectedDashboardSettingDTO = null;
            _droppedDashboardSettingDTO = null;
            var dashboardSettings = await _dashboardSettingService.GetFilteredItemsAsync(
                (dashboardSetting) => dashboardSetting.Type.GetDashboardView() == "Product");
            _sortedDashboardSettingDTOs = dashboardSettings.OrderBy(x => x.OrderNumber).ToList();

            // Skipped on the first load, where the framework renders after initialization anyway.
            if (mustUpdateRender)
            {
                StateHasChanged();
            }
        }

        protected override RenderFragment GetDasboardComponent(DashboardSettingDTO dashboardSettingDTO) =>
            builder =>
            {
                var type = dashboardSettingDTO.Type;
                switch (type) {
                    case EDashboardSettingType.ProductState:
                        builder.OpenComponent(0, typeof(ProductStateChartComponent));
                        break;
                    case EDashboardSettingType.ProductConfigurationState:
                        builder.OpenComponent(0, typeof(ProductConfigurationStateChartComponent));
                        break;
                    case EDashboardSettingType.ProductLicenseLevel:
                        builder.OpenComponent(0, typeof(ProductLicenseLevelChartComponent));
                        break;
                    case EDashboardSettingType.FirmwareVersion:
                        builder.OpenComponent(0, typeof(FirmwareVersionChartComponent));
                        break;
                    // WiFiRoles and any type not listed above fall through to the Wi-Fi role
                    // chart.
                    case EDashboardSettingType.WiFiRoles:
                    default:
                        builder.OpenComponent(0, typeof(ProductWiFiRoleChartComponent));
                        break;
                }
                builder.AddAttribute(1, "DashboardSetting", dashboardSettingDTO);
                // The attribute names must match the chart's parameter names exactly as spelled
                // here. The callbacks use this component as their receiver, so it re-renders after
                // each handler finishes.
                builder.AddAttribute<DashboardSettingDTO>(2, "OnDashbordChartSelected",
                    EventCallback.Factory.Create<DashboardSettingDTO>(this,
                        s => OnDashboardChartSelected(s)));
                builder.AddAttribute<DashboardSettingDTO>(3, "OnDashbordChartDropped",
                    EventCallback.Factory.Create<DashboardSettingDTO>(this,
                        s => OnDashboardChartDropped(s)));
                builder.CloseComponent();
            };
    }
}
