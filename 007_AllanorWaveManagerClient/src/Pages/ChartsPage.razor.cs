/*
 * Picks the chart tab the page shows from an integer parameter cast to EChartTab. When the page
 * initializes, it also asks through the signal manager for any open product detail to close.
 */
using Allanor.WaveManager.Client.Components.ChartComponents;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Helpers;
using Allanor.WaveManager.Client.Services.SignalServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Pages
{
    #region CHARTS PAGE

    [Route(ChartsPage.PAGE_URL)]
    [Authorize]
    public partial class ChartsPage : WMComponentBase
    {
        public const string PAGE_URL = "/Charts";

        [Inject] private SignalManager _signalManager { get; set; }

        private EChartTab _currentChartTab;

        [Parameter]
        public int ChartTab
        {
            get => (int)_currentChartTab;
            set
            {
                // Comparing before assigning avoids a re-render when the same tab value is set
                // again.
                if ( value != (int)_currentChartTab)
                {
                    _currentChartTab = (EChartTab)value;
                    StateHasChanged();
                }    
            }
        }

        protected override void OnInitialized()
        {
            _signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());
            // A tab of 0 is replaced by Wireless, and any other value is cast as given, so 3
            // becomes (EChartTab)3.
            _currentChartTab = ChartTab == 0 ? EChartTab.Wireless : (EChartTab)ChartTab;
            base.OnInitialized();
        }
        private void OnChartTabSelected(EChartTab chartTab)
        {
            // Tab selection writes the field directly, bypassing the parameter setter and its
            // StateHasChanged call.
            _currentChartTab = chartTab;
        }
    }
    #endregion
}
