/*
 * Exposes client settings over HTTP by forwarding each request to ClientSettingBL, which does the
 * lookup, persistence and response building. Read actions require the IsViewer policy, and every
 * create, update, reset or delete requires IsEditor. Update and single delete copy the target id
 * into the returned confirmation's ItemId before sending it.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Server.Services.SignalRServices;

namespace Allanor.WaveManager.Server.Controllers
{
    /// <summary>
    /// The [controller] token makes the base path api/ClientSetting. Literal segments such as
    /// current and reset take routing precedence over {id}, so those requests never reach the id
    /// actions.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class ClientSettingController : ControllerBase
    {
        private readonly ClientSettingBL _clientSettingBL;
        private readonly ISignalRHandlerService _signalR;

        public ClientSettingController(ClientSettingBL clientSettingBL, ISignalRHandlerService signalR)
        {
            _clientSettingBL = clientSettingBL;
            _signalR = signalR;
        }

        [HttpGet]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<ClientSettingDTO> GetAllClientSettingDTOs()
        {
           return _clientSettingBL.GetAllSettingDTOs();
        }

        [HttpGet("{id}")]
        [Authorize(Policy = "IsViewer")]
        public IActionResult GetClientSettingDTO(int id)
        {
            var clientSettingDTO = _clientSettingBL.GetFilteredSettingDTO(cs => cs.Id == id);

            // A null result from the predicate lookup becomes a 404; otherwise the DTO is wrapped
            // in a 200.
            if (clientSettingDTO == null)
            {
                return NotFound();
            }

            return Ok(clientSettingDTO);
        }

        [HttpGet("current")]
        [Authorize(Policy = "IsViewer")]
        public ClientSettingDTO GetCurrentClientSettingDTO()
        {
            return _clientSettingBL.GetCurrentSettingDTO();
        }

        [HttpPost]
        [Authorize(Policy = "IsEditor")]
        public CreateOperationResponseDTO CreateClientSetting(ClientSettingDTO clientSettingDTO)
        {
            return _clientSettingBL.CreateSetting(clientSettingDTO);
        }

        [HttpPut]
        [Authorize(Policy = "IsEditor")]
        public UpdateOperationResponseDTO UpdateClientSetting(ClientSettingDTO clientSettingDTO)
        {
            var confirmDTO = _clientSettingBL.UpdateSetting(clientSettingDTO);
            // ItemId is overwritten with the Id from the request body, so the response names the
            // item the caller asked to update, whatever the business layer put there.
            confirmDTO.ItemId = clientSettingDTO.Id.ToString();
            return confirmDTO;
        }

        [HttpDelete("reset")]
        [Authorize(Policy = "IsEditor")]
        public ResetOperationResponseDTO ResetClientSettings()
        {
            return _clientSettingBL.ResetSettings();
        }

        /// <summary>
        /// Without a template this answers DELETE api/ClientSetting itself, which is a separate
        /// operation from DELETE api/ClientSetting/reset.
        /// </summary>
        [HttpDelete]
        [Authorize(Policy = "IsEditor")]
        public DeleteMultipleOperationResponseDTO DeleteAllClientSettings()
        {
            return _clientSettingBL.DeleteAllSettings();
        }


        [HttpDelete("{id}")]
        [Authorize(Policy = "IsEditor")]
        public DeleteOperationResponseDTO DeleteClientSetting(int id)
        {
          var confirmDTO = _clientSettingBL.DeleteFilteredSetting(clientSetting => clientSetting.Id == id);
          confirmDTO.ItemId = id.ToString();
          return confirmDTO;
        }
    }
}
