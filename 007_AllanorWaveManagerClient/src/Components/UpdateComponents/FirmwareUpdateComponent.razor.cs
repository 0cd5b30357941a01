/*
 * Loads the available firmwares, defaults the firmware choice, and binds the form to a firmware
 * update view model. On submit, it builds one request from the selected products and the chosen
 * schedule and passes the service's response to the base handler.
 */
using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.FirmwareServices;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Shared.DTO.Firmwares;
using Allanor.WaveManager.Shared.DTO.Updates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    public partial class FirmwareUpdateComponent : BaseUpdateComponent
    {
        [Inject] private FirmwareUpdateService _firmwareUpdateService { get; set; }

        [Inject] private FirmwareService _firmwareService { get; set; }

        private FirmwareUpdateVM _firmwareUpdateVM;
        private List<FirmwareDTO> _currrentFirmwares;

        protected override async Task OnInitializedAsync()
        {
            base.OnInitializedAsync();
            _currrentFirmwares = (await _firmwareService.GetAllItemsAsync()).ToList();

            _firmwareUpdateVM = new FirmwareUpdateVM(_localize);
            // Defaults to the first firmware returned, or null when the list is empty.
            _firmwareUpdateVM.Data.FirmwareId = _currrentFirmwares.FirstOrDefault()?.Id;

            // Must come after the view model exists, since the form validates against it.
            _editContext = new EditContext(_firmwareUpdateVM);
        }

        public override async Task SendUpdateRequests()
        {
            SharedFirmwareUpdateRequestDTO requestDTO = new SharedFirmwareUpdateRequestDTO
            {
                ProductIds = _productUpdateVMs.Where(p => p.IsSelected).Select(pr => pr.ProductId).ToArray(),
                PredictedDateTime_Utc = _firmwareUpdateVM.PredictedDateTime?.ToUniversalTime(),
                Data = _firmwareUpdateVM.Data.GetUpdateRequestDTO()
            };
            HandleCreationResponses(await _firmwareUpdateService.CreateFirmwareUpdatesAPI(requestDTO));
        }

        [Inject] private IJSRuntime JSRuntime { get; set; }
    }
}
