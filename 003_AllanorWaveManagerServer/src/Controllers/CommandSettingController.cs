/*
 * Maps HTTP requests for command settings onto CommandSettingBL, with reads under the IsViewer
 * policy and creates, updates, resets and deletes under IsEditor. Every action returns what the
 * business layer produces, unchanged, except the by-id lookup, which turns a null result into a
 * 404.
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
    public class CommandSettingController : ControllerBase
    {
        private readonly CommandSettingBL _commandSettingBL;

        public CommandSettingController(CommandSettingBL commandSettingBL)
        {
            _commandSettingBL = commandSettingBL;
        }

        [HttpGet]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<CommandSettingDTO> GetAllCommandSettingDTOs()
        {
            return _commandSettingBL.GetAllSettingDTOs();
        }

        /// <summary>
        /// Routing tries the literal current segment ahead of {id}, so GET
        /// api/CommandSetting/current reaches the current-setting action.
        /// </summary>
        [HttpGet("{id}")]
        [Authorize(Policy = "IsViewer")]
        public IActionResult GetCommandSettingDTO(int id)
        {
            var commandSettingDTO = _commandSettingBL.GetFilteredSettingDTO(cs => cs.Id == id);

            if (commandSettingDTO == null)
            {
                return NotFound();
            }

            return Ok(commandSettingDTO);
        }

        [HttpGet("current")]
        [Authorize(Policy = "IsViewer")]
        public CommandSettingDTO GetCurrentCommandSettingDTO()
        {
            return _commandSettingBL.GetCurrentSettingDTO();
        }

        /// <summary>
        /// The body-bound DTO is handed on as it is; with [ApiController] a failed model validation
        /// returns 400 before this runs.
        /// </summary>
        [HttpPost]
        [Authorize(Policy = "IsEditor")]
        public CreateOperationResponseDTO CreateCommandSetting(CommandSettingDTO commandSettingDTO)
        {
            return _commandSettingBL.CreateSetting(commandSettingDTO);
        }

        [HttpPut]
        [Authorize(Policy = "IsEditor")]
        public UpdateOperationResponseDTO UpdateCommandSetting(CommandSettingDTO commandSettingDTO)
        {
            // The confirmation goes back exactly as the business layer built it, and no ItemId is
            // filled in here.
            var confirmDTO = _commandSettingBL.UpdateSetting(commandSettingDTO);
            return confirmDTO;
        }

        [HttpDelete("reset")]
        [Authorize(Policy = "IsEditor")]
        public ResetOperationResponseDTO ResetCommandSettings()
        {
            return _commandSettingBL.ResetSettings();
        }

        /// <summary>
        /// DELETE on the bare route calls DeleteAllSettings, while DELETE api/CommandSetting/reset
        /// calls ResetSettings, so the two are distinct business-layer operations.
        /// </summary>
        [HttpDelete]
        [Authorize(Policy = "IsEditor")]
        public DeleteMultipleOperationResponseDTO DeleteAllCommandSettings()
        {
            return _commandSettingBL.DeleteAllSettings();
        }

        [HttpDelete("{id}")]
        [Authorize(Policy = "IsEditor")]
        public DeleteOperationResponseDTO DeleteCommandSetting(int id)
        {
            // The predicate matches on Id only, and the business layer decides what to report when
            // no row matches.
            return _commandSettingBL.DeleteFilteredSetting(setting => setting.Id == id);
        }
    }
}
