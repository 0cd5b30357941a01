/*
 * Serves collect settings over HTTP, handing each request to CollectSettingBL and returning its
 * DTOs or operation confirmations. Besides the list, by-id, current, create, update, reset and
 * delete actions, it reports the MQTT connection state, the only action here that awaits the
 * business layer. Reads need IsViewer and changes need IsEditor.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Allanor.WaveManager.Data.Models;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class CollectSettingController : ControllerBase
    {
        private readonly CollectSettingBL _collectSettingBL;

        public CollectSettingController(CollectSettingBL collectSettingBL)
        {
            _collectSettingBL = collectSettingBL;
        }

        [HttpGet]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<CollectSettingDTO> GetAllSettingDTOs()
        {
           return _collectSettingBL.GetAllSettingDTOs();
        }

        [HttpGet("{id}")]
        [Authorize(Policy = "IsViewer")]
        public IActionResult GetCollectSettingDTO(int id)
        {
            var collectSettingDTO = _collectSettingBL.GetFilteredSettingDTO(cs => cs.Id == id);

            if (collectSettingDTO == null)
            {
                return NotFound();
            }

            return Ok(collectSettingDTO);
        }

        [HttpGet("current")]
        [Authorize(Policy = "IsViewer")]
        public CollectSettingDTO GetCurrentSettingDTO()
        {
            return _collectSettingBL.GetCurrentSettingDTO();
        }

        /// <summary>
        /// The literal segment MqttConnectionState outranks {id} in routing, so a GET to it is not
        /// mistaken for an id lookup.
        /// </summary>
        [HttpGet("MqttConnectionState")]
        [Authorize(Policy = "IsViewer")]
        public async Task<MqttConnectionStateDTO> GetCurrentMqttConnectionStateDTOAsync()
        {
            // The business layer's task is awaited and its DTO is serialized as the response body.
            return await _collectSettingBL.GetCurrentMqttConnectionStateDTOAsync();
        }

        /// <summary>
        /// With [ApiController] the DTO is bound from the request body, and an invalid model is
        /// rejected with a 400 before this method runs.
        /// </summary>
        [HttpPost]
        [Authorize(Policy = "IsEditor")]
        public CreateOperationResponseDTO CreateSetting(CollectSettingDTO collectSettingDTO)
        {
            return _collectSettingBL.CreateSetting(collectSettingDTO);
        }

        [HttpPut]
        [Authorize(Policy = "IsEditor")]
        public UpdateOperationResponseDTO UpdateCollectSetting(CollectSettingDTO collectSettingDTO)
        {
            var confirmDTO = _collectSettingBL.UpdateSetting(collectSettingDTO);
            // The confirmation's ItemId is set from the Id in the request body, replacing any
            // value the business layer gave it.
            confirmDTO.ItemId = collectSettingDTO.Id.ToString();
            return confirmDTO;
        }

        [HttpDelete("reset")]
        [Authorize(Policy = "IsEditor")]
        public ResetOperationResponseDTO ResetCollectSettings()
        {
            return _collectSettingBL.ResetSettings();
        }

        [HttpDelete]
        [Authorize(Policy = "IsEditor")]
        public DeleteMultipleOperationResponseDTO DeleteAllCollectSettings()
        {
            return _collectSettingBL.DeleteAllSettings();
        }


        [HttpDelete("{id}")]
        [Authorize(Policy = "IsEditor")]
        public DeleteOperationResponseDTO DeleteCollectSetting(int id)
        {
          var confirmDTO = _collectSettingBL.DeleteFilteredSetting(collectSetting => collectSetting.Id == id);
          // ItemId echoes the route id whatever the outcome of the delete.
          confirmDTO.ItemId = id.ToString();
          return confirmDTO;
        }
    }
}
