/*
 * Routes under api/AlarmService and keeps the IAlarmService supplied by dependency injection in a
 * read-only field that is set once in the constructor.
 */
using Allanor.WaveManager.WorkerService.Services.OperationalServices.AlarmServices;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.WorkerService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class AlarmServiceController : ControllerBase
    {
        #region Private variables

        private readonly IAlarmService _alarmService;

        #endregion Private variables

        #region Constructor

        public AlarmServiceController(IAlarmService alarmService)
        {
            _alarmService = alarmService;
        }

        #endregion
    }
}
