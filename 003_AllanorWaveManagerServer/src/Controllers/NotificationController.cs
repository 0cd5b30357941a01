/*
 * Exposes notification operations over HTTP by handing each request straight to the injected
 * NotificationBL and returning its result unchanged. Read routes require the "IsViewer" policy,
 * while close and delete routes require "IsEditor". Each operation can target all notifications,
 * one notification by id, or a chosen set. Only the single-item GET maps a missing result to a
 * 404. The other routes return whatever response object the business layer builds, so success and
 * failure details live there.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.Notifications;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class NotificationController : ControllerBase
    {
        /// <summary>
        /// The single collaborator; every action forwards to it, so this class holds no state of
        /// its own.
        /// </summary>
        private readonly NotificationBL _notificationBL;

        public NotificationController(NotificationBL notificationBL)
        {
            _notificationBL = notificationBL;
        }

        [HttpGet]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<NotificationDTO> GetAllNotificationDTOs()
        {
            return _notificationBL.GetAllNotificationDTOs();
        }

        [HttpGet("{id}")]
        [Authorize(Policy = "IsViewer")]
        public IActionResult GetNotificationDTO(int id)
        {
            NotificationDTO? notificationDTO = _notificationBL.GetNotificationDTO(id);
            // A null from the business layer means no notification has that id, and the client
            // gets a 404 with no body.
            if (notificationDTO == null)
            {
                return NotFound();
            }
            return Ok(notificationDTO);
        }

        /// <summary>
        /// POST rather than GET so that the filter criteria can arrive as a request body, which
        /// [ApiController] infers for this complex parameter.
        /// </summary>
        [HttpPost("filtered")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<NotificationDTO> GetFilteredNotificationDTOs(NotificationRequestDTO notificationRequestDTO)
        {
            return _notificationBL.GetFilteredNotificationDTOs(notificationRequestDTO);
        }

        [HttpGet("unread")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<NotificationDTO> GetUnreadNotificationDTOs()
        {
            return _notificationBL.GetUnreadNotificationDTOs();
        }

        [HttpPut("close")]
        [Authorize(Policy = "IsEditor")]
        public UpdateMultipleOperationResponseDTO CloseAllNotifications()
        {
            return _notificationBL.CloseAllNotifications();
        }

        [HttpPut("close/{id}")]
        [Authorize(Policy = "IsEditor")]
        public UpdateOperationResponseDTO CloseNotification(int id)
        {
            // The second argument is fixed to true here; its meaning is defined by NotificationBL.
            return _notificationBL.CloseNotification(id, true);
        }

        /// <summary>
        /// Routing prefers the literal segment, so "close/multiple" reaches this action rather than
        /// CloseNotification with an id of "multiple". The ids come from the request body.
        /// </summary>
        [HttpPut("close/multiple")]
        [Authorize(Policy = "IsEditor")]
        public UpdateMultipleOperationResponseDTO CloseMultipleNotifications(MultipleItemRequestDTO multipleNotificationRequestDTO)
        {
            return _notificationBL.CloseMultipleNotifications(multipleNotificationRequestDTO);
        }

        [HttpDelete]
        [Authorize(Policy = "IsEditor")]
        public DeleteMultipleOperationResponseDTO DeleteAllNotifications()
        {
            return _notificationBL.DeleteAllNotifications();
        }

        [HttpDelete("{id}")]
        [Authorize(Policy = "IsEditor")]
        public DeleteOperationResponseDTO DeleteNotification(int id)
        {
            return _notificationBL.DeleteNotification(id, true);
        }

        /// <summary>
        /// Unlike the close variant, the id set is bound from the query string, so a DELETE to
        /// "multiple" carries its items in the URL. The literal segment likewise takes precedence
        /// over "{id}".
        /// </summary>
        [HttpDelete("multiple")]
        [Authorize(Policy = "IsEditor")]
        public DeleteMultipleOperationResponseDTO DeleteMultipleNotifications([FromQuery] MultipleItemRequestDTO multipleNotificationRequestDTO)
        {
            return _notificationBL.DeleteMultipleNotifications(multipleNotificationRequestDTO);
        }
    }
}
