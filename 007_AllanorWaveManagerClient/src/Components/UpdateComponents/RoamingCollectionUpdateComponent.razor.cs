/*
 * Builds a roaming-data update request from a form view model and the selected products, sends it
 * through the high-volume collection update service and passes the responses to the base handler.
 * The three change handlers keep the state, duration and maximum-top-access-points selection flags
 * consistent.
 */
using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Shared.DTO.Updates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    public partial class RoamingCollectionUpdateComponent : BaseUpdateComponent
    {
        /// <summary>
        /// Created in OnInitializedAsync, so the handlers and SendUpdateRequests rely on
        /// initialization having run first.
        /// </summary>
        private RoamingCollectionUpdateVM _roamingCollectionUpdateVM;

        [Inject] private HighVolumeDataCollectionUpdateService _highVolumeDataCollectionUpdateService { get; set; }

        [Inject] private IJSRuntime JSRuntime { get; set; }

        protected override async Task OnInitializedAsync()
        {
            base.OnInitializedAsync();

            _roamingCollectionUpdateVM = new RoamingCollectionUpdateVM(_localize);

            // Every request from this screen is tagged as roaming data.
            _roamingCollectionUpdateVM.Data.DataType = WaveManager.Shared.Enums.EHighVolumeDataType.RoamingData;

            // The EditContext wraps this same instance, so form edits land in the object
            // SendUpdateRequests reads.
            _editContext = new EditContext(_roamingCollectionUpdateVM);
        }

        public override async Task SendUpdateRequests()
        {
            // Only products marked selected are sent; with none selected, ProductIds is an empty
            // array. A null predicted time stays null rather than being converted.
            var roamingCollectionUpdateRequestDTO = new SharedHighVolumeDataCollectionUpdateRequestDTO
            {
                ProductIds = _productUpdateVMs.Where(p => p.IsSelected).Select(pr => pr.ProductId).ToArray(),

                PredictedDateTime_Utc = _roamingCollectionUpdateVM.PredictedDateTime?.ToUniversalTime(),

                Data = _roamingCollectionUpdateVM.Data.GetUpdateRequestDTO(),
            };

            HandleCreationResponses(await _highVolumeDataCollectionUpdateService.CreateHighVolumeDataCollectionUpdatesAPI(roamingCollectionUpdateRequestDTO));
        }

        /// <summary>
        /// Duration follows state only while collection is enabled. For example, state selected
        /// with collection disabled gives duration false and clears the top-access-points flag.
        /// </summary>
        private void HandleRoamingCollectionStateChanges()
        {
            _roamingCollectionUpdateVM.Data.IsDurationFieldSelected = _roamingCollectionUpdateVM.Data.IsStateFieldSelected
                && _roamingCollectionUpdateVM.Data.IsCollectionEnabled;

            if (!_roamingCollectionUpdateVM.Data.IsStateFieldSelected || !_roamingCollectionUpdateVM.Data.IsCollectionEnabled)
                _roamingCollectionUpdateVM.Data.IsMaximumTopAccessPointsFieldSelected = false;
        }

        /// <summary>
        /// State is made to match duration, and the top-access-points flag is cleared under the
        /// same condition as in the state handler.
        /// </summary>
        private void HandleRoamingCollectionDurationChanges()
        {
            _roamingCollectionUpdateVM.Data.IsStateFieldSelected = _roamingCollectionUpdateVM.Data.IsDurationFieldSelected;

            if (!_roamingCollectionUpdateVM.Data.IsStateFieldSelected || !_roamingCollectionUpdateVM.Data.IsCollectionEnabled)
                _roamingCollectionUpdateVM.Data.IsMaximumTopAccessPointsFieldSelected = false;
        }

        private void HandleRoamingCollectionMaximumTopAccessPointsChanges()
        {
            // Selecting top access points forces state and duration on; deselecting it leaves them
            // as they are.
            if (_roamingCollectionUpdateVM.Data.IsMaximumTopAccessPointsFieldSelected)
            {
                _roamingCollectionUpdateVM.Data.IsStateFieldSelected = true;
                _roamingCollectionUpdateVM.Data.IsDurationFieldSelected = true;
            }
        }
    }
}
