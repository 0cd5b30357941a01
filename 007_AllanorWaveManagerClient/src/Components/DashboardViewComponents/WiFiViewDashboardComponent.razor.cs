/*
 * Fills the WiFi dashboard view with chart components. RefreshDashboardSettings clears the current
 * selection and drop target, loads the settings whose type maps to the WiFi view, and stores them
 * sorted by OrderNumber. GetDasboardComponent then turns each setting into the chart component for
 * its type and wires the selection and drop callbacks back to the base handlers.
 */
using Allanor.WaveManager.Client.Components.DashboardChartComponents;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Components;

namespace Allanor.WaveManager.Client.Components.DashboardViewComponents
{
    public class WiFiViewDashboardComponent : BaseViewDashboardComponent
    {
        #region Methods
        protected override async Task RefreshDashboardSettings(bool mustUpdateRender = true)
        {
            // Clearing both first keeps a stale selection or drop target from pointing at a
            // setting that the reload may drop.
            _selectedDashboardSettingDTO = null;
            _droppedDashboardSettingDTO = null;

            // Keeps only settings whose type maps to the name nameof(EDashboardViewType.WiFi).
            DashboardSettingDTO[] results = await _dashboardSettingService.GetFilteredItemsAsync(dashboardSetting => dashboardSetting.Type.GetDashboardView() == nameof(EDashboardViewType.WiFi));

            // OrderBy is stable, so settings that share an OrderNumber keep the order the service
            // returned.
            _sortedDashboardSettingDTOs = results.OrderBy(x => x.OrderNumber).ToList();

            // Passing false skips the re-render and leaves it to the caller.
            if (mustUpdateRender)
                StateHasChanged();
        }

        protected override RenderFragment GetDasboardComponent(DashboardSettingDTO dashboardSettingDTO)
        {
            return builder =>
            {
                // Only one branch runs per call, so each may use sequence 0; any type not listed,
                // including AssociatedClientPerBSsid, gets the per-BSSID chart.
                switch (dashboardSettingDTO.Type)
                {
                    case EDashboardSettingType.AssociatedClientState:
                        builder.OpenComponent<AssociatedClientStateChartComponent>(0);
                        break;
                    case EDashboardSettingType.AssociatedClientPerSsid:
                        builder.OpenComponent<AssociatedClientPerSsidChartComponent>(0);
                        break;
                    case EDashboardSettingType.AssociatedClientPerChannel:
                        builder.OpenComponent<AssociatedClientPerChannelChartComponent>(0);
                        break;
                    case EDashboardSettingType.AssociatedClientPerFrequencyBand:
                        builder.OpenComponent<AssociatedClientPerFrequencyBandChartComponent>(0);
                        break;
                    case EDashboardSettingType.AssociatedClientPerBSsid:
                    default:
                        builder.OpenComponent<AssociatedClientPerBSsidChartComponent>(0);
                        break;
                }

                #region attributes
                // These attribute names must match the chart components' parameter names,
                // including the OnDashbord spelling.
                builder.AddAttribute(1, "DashboardSetting", dashboardSettingDTO);
                builder.AddAttribute(2, "OnDashbordChartSelected", EventCallback.Factory.Create<DashboardSettingDTO>(this, s => OnDashboardChartSelected(s)));
                builder.AddAttribute(3, "OnDashbordChartDropped", EventCallback.Factory.Create<DashboardSettingDTO>(this, s => OnDashboardChartDropped(s)));
                #endregion

                builder.CloseComponent();
            };
        }
        #endregion
    }
}
