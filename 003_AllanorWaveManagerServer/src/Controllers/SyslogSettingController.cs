/*
 * Handles syslog settings under api/SyslogSetting in the same way as the operational-setting
 * controller. Every action forwards to the injected SyslogSettingBL and returns its result
 * unchanged. Viewing needs IsViewer, while creating, updating, resetting and deleting need
 * IsEditor.
 */
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route ("api/[controller]")]
    [ApiController]
    public class SyslogSettingController : ControllerBase
    {
        private readonly Server.Services.BusinessLogicServices.SyslogSettingBL _syslogSettingBL;

        public SyslogSettingController(Server.Services.BusinessLogicServices.SyslogSettingBL syslogSettingBL)
        {
            _syslogSettingBL = syslogSettingBL;
        }

        [HttpGet]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<SyslogSettingDTO> GetAllSyslogSettingDTOs()
        {
            return _syslogSettingBL.GetAllSyslogSettingDTOs();
        }

        [HttpGet ("{id}")]
        [Authorize(Policy = "IsViewer")]
        public SyslogSettingDTO GetSyslogSettingDTO(int id)
        {
            return _syslogSettingBL.GetSyslogSettingDTO(id);
        }

        /// <summary>
        /// As a literal route, current takes precedence over {id}, so the word is never bound as an
        /// id for GetSyslogSettingDTO.
        /// </summary>
        [HttpGet ("current")]
        [Authorize(Policy = "IsViewer")]
        public SyslogSettingDTO GetCurrentSyslogSettingDTO()
        {
            return _syslogSettingBL.GetCurrentSyslogSettingDTO();
        }

        /// <summary>
        /// Create is POST and update is PUT, and both take the whole SyslogSettingDTO from the
        /// request body; how its id is treated is left to SyslogSettingBL.
        /// </summary>
        [HttpPost]
        [Authorize(Policy = "IsEditor")]
        public CreateOperationResponseDTO CreateSyslogSetting(SyslogSettingDTO syslogSettingDTO)
        {
            return _syslogSettingBL.CreateSyslogSetting(syslogSettingDTO);
        }

        [HttpPut]
        [Authorize(Policy = "IsEditor")]
        public UpdateOperationResponseDTO UpdateSyslogSetting(SyslogSettingDTO syslogSettingDTO)
        {
            return _syslogSettingBL.UpdateSyslogSetting(syslogSettingDTO);
        }

        [HttpDelete ("reset")]
        [Authorize(Policy = "IsEditor")]
        public ResetOperationResponseDTO ResetSyslogSettings()
        {
            return _syslogSettingBL.ResetSyslogSettings();
        }

        /// <summary>
        /// The bare DELETE on the controller root calls DeleteAllSyslogSettings and returns a
        /// multiple-item result type, unlike reset above.
        /// </summary>
        [HttpDelete]
        [Authorize(Policy = "IsEditor")]
        public DeleteMultipleOperationResponseDTO DeleteAllSyslogSettings()
        {
            return _syslogSettingBL.DeleteAllSyslogSettings();
        }

        [HttpDelete ("{id}")]
        [Authorize(Policy = "IsEditor")]
        public DeleteOperationResponseDTO DeleteSyslogSetting(int id)
        {
            return _syslogSettingBL.DeleteSyslogSetting(id);
        }
    }
}
