using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents
{
    /// <summary>
    /// ProductNetworkComponent class
    /// </summary>
    public partial class ProductNetworkComponent : 
        WMComponentBase,
        IListener<ProductElementSelectedWebAssemblySignal>
    {
        #region Private members

        /// <summary>
        /// List of <see cref="NetworkVM"/>
        /// </summary>
        private List<NetworkVM>? _networkVMs;

        /// <summary>
        /// Network selected Id
        /// </summary>
        private int? _selectedNetworkId=null;

        #endregion Private members

        #region Parameters

        /// <summary>
        /// The <see cref="ProductVM"/> must be provided by parent
        /// </summary>
        [Parameter]
        public required ProductVM ProductVM { get; set; }

        #endregion Parameters

        #region Injected

        /// <summary>
        /// IStringLocalizer injection
        /// </summary>
        [Inject]
        private IStringLocalizer<ProductNetworkComponent> _localize { get; set; }

        /// <summary>
        /// SignalManager service injection
        /// </summary>
        [Inject]
        private SignalManager _signalManager { get; set; }

        /// <summary>
        /// NetworkService injection
        /// </summary>
        [Inject]
        private NetworkService _networkService { get; set; }

        #endregion Injected

        #region Override

        /// <summary>
        /// Component initialization override
        /// </summary>
        /// <returns>A Task</returns>
        protected override async Task OnParametersSetAsync()
        {
            // Runs on every parameter set, not only the first, so a new ProductVM from the parent
            // reloads the interfaces for that product.
            await RefreshNetworksAsync();
        }

        #endregion Override

        #region Internal methods

        /// <summary>
        /// Refresh current networks
        /// </summary>
        /// <returns></returns>
        private async Task RefreshNetworksAsync()
        {

            //Get all network items filtered by corresponding product
            var networks = (await _networkService.GetFilteredItemsAsync(network => network.ProductId == ProductVM.UniqueId)).ToList();
            // The list is replaced as a whole. An empty result gives an empty table, while null
            // (before the first load) renders no rows at all.
            _networkVMs = networks.Select(n => new NetworkVM(n)).ToList();
        }

        #endregion Internal methods

        #region Callback

        /// <summary>
        /// Network selection callback
        /// </summary>
        /// <param name="networkVM">The item selected</param>
        private void OnNetworkItemSelected(NetworkVM networkVM)
        {
            // Kept so the markup can highlight the row whose Id matches. The match is by Id, not
            // by reference, so the highlight survives a list rebuild when Ids stay the same.
            _selectedNetworkId = networkVM.Id;

            //Pus product network selections signal
            _signalManager.PublishWebAssemblySignal(new ProductNetworkSelectedWebAssemblySignal(networkVM.Id));
        }

        #endregion Callback

        #region IListener implementation

        /// <summary>
        /// Product element selection signal
        /// </summary>
        /// <param name="signal">The signal instance</param>
        public void Handle(ProductElementSelectedWebAssemblySignal signal)
        {
            // Any non-null element-selection signal clears the highlight, whichever element it
            // carries.
            if (signal != null)
            {
                //Unselected the current network (for color unselect)
                _selectedNetworkId = null;
                // The signal arrives outside Blazor's UI event handling, so the component does not
                // re-render by itself and the highlight would stay.
                StateHasChanged();
            }
        }

        #endregion IListener implementation
    }
}
