/*
 * Charts license usage in two variants that share one base, which refreshes on every license
 * status update signal. The local variant splits the total into available and used licenses, and
 * the Aws variant adds reserved tokens as a third part. Both fetch the current license status,
 * rebuild fixed, colour-coded items whose names embed the counts, and fall back to the no-data
 * message when the total is zero. Neither overrides HandleDataSelection, so clicking an item does
 * nothing.
 */
using Allanor.WaveManager.Client.Services.HttpServices.LicenseServices;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.DashboardChartComponents
{
    public abstract class BaseLicenseStateChartComponent : BaseDashboardChartComponent,
    IListener<LicenseStatusUpdatedWebAssemblySignal>
    {
        [Inject] protected LicenseService _licenseService { get; set; }

        #region  Signal Handlers
        /// <summary>
        /// Uses the default mustUpdateRender of true, so the card re-renders once the new status is
        /// loaded.
        /// </summary>
        public async void Handle(LicenseStatusUpdatedWebAssemblySignal signal)
        {
            await RefreshChartItemsAsync();
        }
        #endregion

        #region Abstract Methods
        /// <summary>
        /// Each concrete variant returns its own runtime type.
        /// </summary>
        public abstract Type GetLicenseStateChartComponentType();
        #endregion
    }

    public class LocalLicenseStateChartComponent : BaseLicenseStateChartComponent
    {
        #region Refresh methods
        protected override async Task RefreshChartItemsAsync(bool mustUpdateRender = true)
        {
            LicenseStatusDTO currentLicenseStatusDTO = await _licenseService.GetCurrentLicenseStatusAPI();
            // The total is available plus used. For example, 8 available and 2 used give 10, with
            // items named Available (8) and Used (2).
            _total = currentLicenseStatusDTO.AvailableNumber + currentLicenseStatusDTO.UsedNumber;

            _chartItems.Clear();
            // When both counts are zero no items are added, and the card shows its no-data
            // message.
            if (_total > 0)
            {
                // Ids stay fixed and unlocalized, while Names carry the localized label together
                // with the count.
                _chartItems.Add(new DashboardChartItem{ Id = "Available",
                    Name = _localize[$"Available ({currentLicenseStatusDTO.AvailableNumber})"].Value,
                    Count = currentLicenseStatusDTO.AvailableNumber,
                    Color = "#008000"}); //Green

                _chartItems.Add(new DashboardChartItem{ Id = "Used",
                    Name = _localize[$"Used ({currentLicenseStatusDTO.UsedNumber})"].Value,
                    Count = currentLicenseStatusDTO.UsedNumber,
                    Color = "#FF0000"}); // Red
            }

            _areLastReceivedDataDisplayed = false;

            if (mustUpdateRender)
            {
                StateHasChanged();
            }
        }
        protected override string GetChartTitle()
        {
            return _localize[$"{DashboardSetting.Title} - {_total} Product(s)"].Value;
        }
        protected override string GetChartName()
        {
            return _localize["License Usage"].Value;
        }
        #endregion
        #region Abstract Methods implementation
        public override System.Type GetLicenseStateChartComponentType()
        {
            return typeof(LocalLicenseStateChartComponent);
        }
        #endregion
    }
    public class AwsLicenseStateChartComponent : BaseLicenseStateChartComponent
    {
        #region Refresh methods
        protected override async Task RefreshChartItemsAsync(bool mustUpdateRender = true)
        {
            LicenseStatusDTO currentLicenseStatusDTO = await _licenseService.GetCurrentLicenseStatusAPI();
            // Adds reserved tokens to the sum. For example, 5 available, 3 reserved and 2 used
            // give a total of 10 and three items.
            _total = currentLicenseStatusDTO.AvailableNumber + currentLicenseStatusDTO.ReservedNumber + currentLicenseStatusDTO.UsedNumber;

            _chartItems.Clear();
            if (_total > 0)
            {
                _chartItems.Add(new DashboardChartItem{ Id = "Available",
                    Name = _localize[$"Available Tokens ({currentLicenseStatusDTO.AvailableNumber})"].Value,
                    Count = currentLicenseStatusDTO.AvailableNumber,
                    Color = "#008000"}); //Green

                _chartItems.Add(new DashboardChartItem{ Id = "Reserved",
                    Name = _localize[$"Reserved Tokens ({currentLicenseStatusDTO.ReservedNumber})"].Value,
                    Count = currentLicenseStatusDTO.ReservedNumber,
                    Color = "#FF8000"}); // Orange

                // Item order is fixed (available, reserved, used), each with its own colour,
                // whatever the counts are.
                _chartItems.Add(new DashboardChartItem{ Id = "Used",
                    Name = _localize[$"Used Tokens ({currentLicenseStatusDTO.UsedNumber})"].Value,
                    Count = currentLicenseStatusDTO.UsedNumber,
                    Color = "#FF0000"}); // Red
            }

            _areLastReceivedDataDisplayed = false;

            if (mustUpdateRender)
            {
                StateHasChanged();
            }
        }
        /// <summary>
        /// Same title pattern as the local variant, but counted in tokens.
        /// </summary>
        protected override string GetChartTitle()
        {
            return _localize[$"{DashboardSetting.Title} - {_total} Token(s)"].Value;
        }
        protected override string GetChartName()
        {
            return _localize["License Tokens"].Value;
        }
        #endregion
        #region Abstract Methods implementation
        public override System.Type GetLicenseStateChartComponentType()
        {
            return typeof(AwsLicenseStateChartComponent);
        }
        #endregion
    }
}
