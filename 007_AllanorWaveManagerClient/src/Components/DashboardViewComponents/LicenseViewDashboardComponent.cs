/*
 * Dashboard view limited to settings whose type maps to the License view. Each setting is drawn by
 * a chart component whose type comes from the injected license chart component.
 */
using Allanor.WaveManager.Client.Components.DashboardChartComponents;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Components;
namespace Allanor.WaveManager.Client.Components.DashboardViewComponents
{
    public class LicenseViewDashboardComponent : BaseViewDashboardComponent
    {
        [Inject] private BaseLicenseStateChartComponent _licenseStateChartComponent { get; set; } = default!;

        protected override async Task RefreshDashboardSettings(bool mustUpdateRender = true)
        {
            // Resets any pending drag selection before reloading, because the list objects are
            // replaced.
            _selectedDashboardSettingDTO = null;
            _droppedDashboardSettingDTO = null;
            var dashboardSettings = await _dashboardSettingService.GetFilteredItemsAsync(
                (dashboardSetting) => dashboardSetting.Type.GetDashboardView() == "License");
            _sortedDashboardSettingDTOs = dashboardSettings.OrderBy(x => x.OrderNumber).ToList();

            if (mustUpdateRender)
            {
                StateHasChanged();
            }
        }

        protected override RenderFragment GetDasboardComponent(DashboardSettingDTO dashboardSettingDTO) =>
            builder =>
            {
                var type = dashboardSettingDTO.Type;
                // Only the DashboardSetting parameter is passed. No select or drop callbacks are
                // wired, so charts in this view never reach the base reorder handlers.
                builder.OpenComponent(0, _licenseStateChartComponent.GetLicenseStateChartComponentType());
                builder.AddAttribute(1, "DashboardSetting", dashboardSettingDTO);
                builder.CloseComponent();
            };
    }
}
