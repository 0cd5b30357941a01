using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.Constants;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents
{
    /// <summary>
    /// SumarryView class
    /// </summary>
    public partial class SumarryView : WMComponentBase,
        IListener<ProductUpdatedWebAssemblySignal>,
        IListener<CurrentGroupChangedWebAssemblySignal>,
        IListener<ClientSettingUpdatedServerSignal>
    {
        #region Private members

        /// <summary>
        /// Current client settings
        /// </summary>
        private ClientSettingDTO? _currentClientSettings;

        /// <summary>
        /// Number of online products
        /// </summary>
        private int _onLineProductsNumber = 0;

        /// <summary>
        /// Number of unreachable products
        /// </summary>
        private int _unreachableLineProductsNumber = 0;

        /// <summary>
        /// Number of updated products
        /// </summary>
        private int _updatedProductsNumber = 0;

        /// <summary>
        /// Number of warning state products
        /// </summary>
        private int _warningStateProductsNumber = 0;

        /// <summary>
        /// Number of new products
        /// </summary>
        private int _newProductsNumber = 0;

        #endregion Private members

        #region Injected

        /// <summary>
        /// StringLocalizer injection
        /// </summary>
        [Inject]
        private IStringLocalizer<SumarryView> _localize { get; set; }

        /// <summary>
        /// LocalStoreService injection
        /// </summary>
        [Inject]
        private LocalStoreService _localStoreService { get; set; }

        /// <summary>
        /// ProductService injection
        /// </summary>
        [Inject]
        private ProductService _productService { get; set; }

        /// <summary>
        /// ClientSettingService injection
        /// </summary>
        [Inject]
        private ClientSettingService _clientSettingService { get; set; }

        #endregion Injected

        #region IListener implementation

        /// <summary>
        /// Product updated signal implementation
        /// </summary>
        /// <param name="obj">The signal</param>
        public async void Handle(ProductUpdatedWebAssemblySignal obj)
        {
            // Recounts for the current group. RefreshAsync requests the re-render itself, because
            // this call does not come from a UI event.
            await RefreshAsync();
        }

        /// <summary>
        /// Product list updated signal implementation
        /// </summary>
        /// <param name="obj">The signal</param>
        public async void Handle(CurrentGroupChangedWebAssemblySignal obj)
        {
            // A group change swaps the whole product set, so all five counts are recomputed from
            // scratch.
            await RefreshAsync();
        }

        /// <summary>
        /// Client settings updated signal implementation
        /// </summary>
        /// <param name="obj">The signal</param>
        public async void Handle(ClientSettingUpdatedServerSignal obj)
        {
            // The settings are reloaded so the box colors follow the update, then the counts are
            // recomputed.
            _currentClientSettings = await _clientSettingService.GetCurrentItemAsync();
            await RefreshAsync();
        }

        #endregion IListener implementation

        #region Override

        /// <summary>
        /// Component initializtion override
        /// </summary>
        /// <returns>A Task</returns>
        protected override async Task OnInitializedAsync()
        {
            // Settings must be loaded before anything shows. The markup renders nothing while they
            // are null, since every box color comes from them.
            _currentClientSettings = await _clientSettingService.GetCurrentItemAsync();
            // Counts are computed after the settings load, so the first visible render already
            // shows real numbers rather than the zero defaults.
            await RefreshAsync();
        }

        #endregion Override

        #region Internal methods

        /// <summary>
        /// Refresh the statistics
        /// </summary>
        /// <returns>A Task</returns>
        private async Task RefreshAsync()
        {
            // Materialized once so the five counts below read the same snapshot from a single
            // service call.
            var existingProdutcs = (await _productService.GetCurrentGroupedProductsAsync()).ToList();

            // Only these five states are counted. Products in any other state appear in no box, so
            // the boxes can add up to less than the group size.
            _onLineProductsNumber = existingProdutcs.Count(prod => prod.CurrentStatus.State == EProductState.Online);
            _unreachableLineProductsNumber = existingProdutcs.Count(prod => prod.CurrentStatus.State == EProductState.Unreachable);
            _updatedProductsNumber = existingProdutcs.Count(prod => prod.CurrentStatus.State == EProductState.Updated);
            _newProductsNumber = existingProdutcs.Count(prod => prod.CurrentStatus.State == EProductState.JustInstalled);
            _warningStateProductsNumber = existingProdutcs.Count(prod => prod.CurrentStatus.State == EProductState.Warning);

            // Needed because RefreshAsync also runs from signal handlers, where Blazor does not
            // re-render automatically.
            StateHasChanged();
        }

        #endregion Internal method

        #region Callback

        /// <summary>
        /// A state filter is clicked
        /// </summary>
        /// <param name="State">The state selected</param>
        private async void OnStateFilterClicked(EProductState State)
        {
            //Remove display filter products
            await _localStoreService.RemoveDisplayFiltersAsync();

            // The earlier filters are removed first, so this state filter is the only one left.
            // The state is stored as its integer value in text form under a fixed tag.
            await _localStoreService.AddDisplayFilterAsync("ProductStateFilterTag", ((int)State).ToString());

            // Published only after both storage writes have been awaited, so listeners that read
            // the stored filters see the new state.
            _signalManager.PublishWebAssemblySignal(new DisplayFilterUpdatedWebAssemblySignal());
           
        }

        #endregion Callback
    }
}
