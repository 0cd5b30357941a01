/*
 * Serves dashboard settings through DashboardSettingBL with list, by-id, create, update, reset and
 * delete actions, but no current-setting action. The class-level [Authorize] requires an
 * authenticated user on every action, and each action also demands its own IsViewer or IsEditor
 * policy. Creation is the one place where the controller changes data itself: it assigns the new
 * dashboard's OrderNumber before handing the DTO on.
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
    [Authorize]
    public class DashboardSettingController : ControllerBase
    {
        private readonly DashboardSettingBL _dashboardSettingBL;

        public DashboardSettingController(DashboardSettingBL dashboardSettingBL)
        {
            _dashboardSettingBL = dashboardSettingBL;
        }

        /// <summary>
        /// The attribute templates alone shape the URLs here, not the method names, so this answers
        /// GET api/DashboardSetting.
        /// </summary>
        [HttpGet]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<DashboardSettingDTO> GetAllAlarmSettingDTOs()
        {
           return _dashboardSettingBL.GetAllSettingDTOs();
        }

        [HttpGet("{id}")]
        [Authorize(Policy = "IsViewer")]
        public IActionResult GetDashboardSettingDTO(int id)
        {
            // The lookup passes a predicate on Id; a null result becomes a 404, and anything else
            // is returned with a 200.
            var dashboardSettingDTO = _dashboardSettingBL.GetFilteredSettingDTO(ds => ds.Id == id);

            if (dashboardSettingDTO == null)
            {
                return NotFound();
            }

            return Ok(dashboardSettingDTO);
        }

        [HttpPost]
        [Authorize(Policy = "IsEditor")]
        public CreateOperationResponseDTO CreateDashboardSetting(DashboardSettingDTO dashboardSettingDTO)
        {
            // New dashboards are appended after the highest existing order number. For example,
            // existing order numbers 1, 2 and 5 give OrderNumber 6. Any value sent by the client
            // is discarded. Two concurrent creates can receive the same one.
            dashboardSettingDTO.OrderNumber = _dashboardSettingBL.GetAllSettingDTOs().Select(ds => ds.OrderNumber).DefaultIfEmpty(0).Max() + 1;
            return _dashboardSettingBL.CreateSetting(dashboardSettingDTO);
        }


        [HttpPut]
        [Authorize(Policy = "IsEditor")]
        public UpdateOperationResponseDTO UpdateDashboardSetting(DashboardSettingDTO dashboardSettingDTO)
        {
            // ItemId is then set from the body's Id, so the reply names the updated dashboard.
            var confirmDTO = _dashboardSettingBL.UpdateSetting(dashboardSettingDTO);
            confirmDTO.ItemId = dashboardSettingDTO.Id.ToString();
            return confirmDTO;
        }


        /// <summary>
        /// DELETE api/DashboardSetting/reset maps here, while DELETE on the bare route goes to
        /// DeleteAllDashboardSettings.
        /// </summary>
        [HttpDelete("reset")]
        [Authorize(Policy = "IsEditor")]
        public ResetOperationResponseDTO ResetAlarmSettings()
        {
            return _dashboardSettingBL.ResetSettings();
        }

        [HttpDelete]
        [Authorize(Policy = "IsEditor")]
        public DeleteMultipleOperationResponseDTO DeleteAllDashboardSettings()
        {
            return _dashboardSettingBL.DeleteAllSettings();
        }


        [HttpDelete("{id}")]
        [Authorize(Policy = "IsEditor")]
        public DeleteOperationResponseDTO DeleteDashboardSetting(int id)
        {
          // Only the route id is used for matching, and ItemId reports that same id back whatever
          // the outcome of the delete.
          var confirmDTO = _dashboardSettingBL.DeleteFilteredSetting(dashboardSetting => dashboardSetting.Id == id);
          confirmDTO.ItemId = id.ToString();
          return confirmDTO;
        }
    }
}
