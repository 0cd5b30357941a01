/*
 * Declares an API controller routed at api/NotificationService that receives an
 * INotificationService through constructor injection and keeps it in a read-only field.
 */
using Allanor.WaveManager.WorkerService.Services.OperationalServices.NotificationServices;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.WorkerService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class NotificationServiceController : ControllerBase
    {
        private readonly INotificationService _notificationService;

        public NotificationServiceController (INotificationService notificationService)
        {
            _notificationService = notificationService;
        }
    }
}
