/*
 * Serves operational settings under api/OperationalSetting, with each action a one-line
 * pass-through to the injected OperationalSettingBL. GET actions need IsViewer, while POST, PUT
 * and every DELETE need IsEditor. Besides create, read, update and delete by id, it offers a
 * current setting and two bulk DELETE routes, reset and the bare root. Those two return different
 * response types, and whatever else sets them apart lies in the business layer.
 */
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route ("api/[controller]")]
    [ApiController]
    public class OperationalSettingController : ControllerBase
    {
        private readonly Server.Services.BusinessLogicServices.OperationalSettingBL _operationalSettingBL;

        public OperationalSettingController(Server.Services.BusinessLogicServices.OperationalSettingBL operationalSettingBL)
        {
            _operationalSettingBL = operationalSettingBL;
        }

        [HttpGet]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<OperationalSettingDTO> GetAllOperationalSettingDTOs()
        {
            return _operationalSettingBL.GetAllOperationalSettingDTOs();
        }

        [HttpGet ("{id}")]
        [Authorize(Policy = "IsViewer")]
        public OperationalSettingDTO GetOperationalSettingDTO(int id)
        {
            return _operationalSettingBL.GetOperationalSettingDTO(id);
        }

        /// <summary>
        /// The literal route current outranks {id} in routing, so GET current reaches this action
        /// instead of being bound as an id for GetOperationalSettingDTO.
        /// </summary>
        [HttpGet ("current")]
        [Authorize(Policy = "IsViewer")]
        public OperationalSettingDTO GetCurrentOperationalSettingDTO()
        {
            return _operationalSettingBL.GetCurrentOperationalSettingDTO();
        }

        [HttpPost]
        [Authorize(Policy = "IsEditor")]
        public CreateOperationResponseDTO CreateOperationalSetting(OperationalSettingDTO operationalSettingDTO)
        {
            return _operationalSettingBL.CreateOperationalSetting(operationalSettingDTO);
        }

        [HttpPut]
        [Authorize(Policy = "IsEditor")]
        public UpdateOperationResponseDTO UpdateOperationalSetting(OperationalSettingDTO operationalSettingDTO)
        {
            return _operationalSettingBL.UpdateOperationalSetting(operationalSettingDTO);
        }

        /// <summary>
        /// Both reset and the bare route below are DELETE without an id; they call different
        /// OperationalSettingBL methods and return ResetOperationResponseDTO and
        /// DeleteMultipleOperationResponseDTO respectively.
        /// </summary>
        [HttpDelete ("reset")]
        [Authorize(Policy = "IsEditor")]
        public ResetOperationResponseDTO ResetOperationalSettings()
        {
            return _operationalSettingBL.ResetOperationalSettings();
        }

        [HttpDelete]
        [Authorize(Policy = "IsEditor")]
        public DeleteMultipleOperationResponseDTO DeleteAllOperationalSettings()
        {
            return _operationalSettingBL.DeleteAllOperationalSettings();
        }

        /// <summary>
        /// An id that does not parse as int fails model binding, and under [ApiController] that
        /// yields an automatic 400 response before OperationalSettingBL is called.
        /// </summary>
        [HttpDelete ("{id}")]
        [Authorize(Policy = "IsEditor")]
        public DeleteOperationResponseDTO DeleteOperationalSetting(int id)
        {
            return _operationalSettingBL.DeleteOperationalSetting(id);
        }
    }
}
