/*
 * Exposes one POST endpoint, api/DatabaseService/ResetDatabases, which passes the reset request
 * synchronously to the injected IDatabaseService and returns its response.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.DatabaseServices;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.WorkerService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class DatabaseServiceController : ControllerBase
    {
        #region Private variables
        private readonly IDatabaseService _databaseService;
        #endregion Private variables

        #region Constructor
        public DatabaseServiceController(IDatabaseService databaseService)
        {
            _databaseService = databaseService;
        }

        #endregion

        /// <summary>
        /// The route segment is ResetDatabases while the C# method is ResetDatabase. The attribute,
        /// not the method name, sets the URL, so clients must call the route name.
        /// </summary>
        [HttpPost("ResetDatabases")]
        public UpdateOperationInterServiceResponse ResetDatabase(ResetDatabaseInterServiceRequest request)
        {
            return _databaseService.ResetDatabases(request);
        }
    }
}
