/*
 * Exposes CRUD operations for notification settings over HTTP, plus a reset route and an SMTP
 * connection check, by delegating to NotificationSettingBL. Viewers may read settings and check
 * SMTP status, while editors may create, update, reset and delete. Lookups and deletes by id pass
 * a predicate on Id to the business layer rather than the raw id. Update and single delete
 * overwrite the returned response's ItemId with the id from the request, so clients always get it
 * echoed back.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.DTO.Tools;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class NotificationSettingController : ControllerBase
    {
        private readonly NotificationSettingBL _notificationSettingBL;

        public NotificationSettingController(NotificationSettingBL notificationSettingBL)
        {
            _notificationSettingBL = notificationSettingBL;
        }

        [HttpGet]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<NotificationSettingDTO> GetAllNotificationSettingDTOs()
        {
            return _notificationSettingBL.GetAllSettingDTOs();
        }

        [HttpGet("{id}")]
        [Authorize(Policy = "IsViewer")]
        public IActionResult GetNotificationSettingDTO(int id)
        {
            // The predicate selects by primary key; a null result becomes a 404 instead of an
            // empty 200.
            var notificationSettingDTO = _notificationSettingBL.GetFilteredSettingDTO(ns => ns.Id == id);
            if (notificationSettingDTO == null)
            {
                return NotFound();
            }
            return Ok(notificationSettingDTO);
        }

        [HttpGet("current")]
        [Authorize(Policy = "IsViewer")]
        public NotificationSettingDTO GetCurrentNotificationSettingDTO()
        {
            // Returns the DTO straight from the business layer with no null check, unlike the
            // by-id route.
            return _notificationSettingBL.GetCurrentSettingDTO();
        }

        [HttpPost]
        [Authorize(Policy = "IsEditor")]
        public CreateOperationResponseDTO CreateNotificationSetting(NotificationSettingDTO notificationSettingDTO)
        {
            return _notificationSettingBL.CreateSetting(notificationSettingDTO);
        }

        [HttpPut]
        [Authorize(Policy = "IsEditor")]
        public UpdateOperationResponseDTO UpdateNotificationSetting(NotificationSettingDTO notificationSettingDTO)
        {
            UpdateOperationResponseDTO uaor = _notificationSettingBL.UpdateSetting(notificationSettingDTO);
            // The id is stamped onto the response after the update runs, so the business layer's
            // own ItemId value is replaced. For example, an update of setting 7 always answers
            // with ItemId "7".
            uaor.ItemId = notificationSettingDTO.Id.ToString();
            return uaor;
        }

        /// <summary>
        /// The literal "reset" segment wins over "{id}" in routing, so this action is not read as a
        /// delete of an id.
        /// </summary>
        [HttpDelete("reset")]
        [Authorize(Policy = "IsEditor")]
        public ResetOperationResponseDTO ResetNotificationSettings()
        {
            return _notificationSettingBL.ResetSettings();
        }

        [HttpDelete]
        [Authorize(Policy = "IsEditor")]
        public DeleteMultipleOperationResponseDTO DeleteAllNotificationSettings()
        {
            return _notificationSettingBL.DeleteAllSettings();
        }

        [HttpDelete("{id}")]
        [Authorize(Policy = "IsEditor")]
        public DeleteOperationResponseDTO DeleteNotificationSetting(int id)
        {
            DeleteOperationResponseDTO dar = _notificationSettingBL.DeleteFilteredSetting(notificationSetting => notificationSetting.Id == id);
            // Echoes the requested id as a string whether or not a matching setting was deleted.
            dar.ItemId = id.ToString();
            return dar;
        }

        [HttpGet("smtpConnectionStatus")]
        [Authorize(Policy = "IsViewer")]
        public SmtpConnectionStatusResponseDTO GetSmtpConnectionStatus()
        {
            // Reports whether the configured SMTP server can be reached, as judged by
            // NotificationSettingBL.
            return _notificationSettingBL.GetSmtpConnectionStatus();
        }
    }
}
