/*
 * Resets client-related database tables on request and tells other services about it.
 * ResetDatabases stops the operational scheduler and runs ResetDatabaseTables. It then restarts
 * the scheduler and broadcasts a DatabaseResetInterServiceSignal that says which data sets were
 * reset. Failures are logged and returned in the response instead of being thrown.
 * ResetDatabaseTables builds a DatabaseManager for the launch client id, clears the flagged
 * contexts, and then recreates or updates all database schemas.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Services.DatabaseManagerServices;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.DatabaseServices;
using Microsoft.Extensions.Localization;
using System;
using System.Text.Json;

namespace Allanor.WaveManager.WorkerService.Services.DatabaseServices
{
    /// <summary>
    /// Service class for controlling the databases
    /// </summary>
    public class DatabaseService : IDatabaseService, IInterServiceSignalListener
    {
        #region Fields
        private readonly ILogger<DatabaseService> _logger;
        private readonly IStringLocalizer<DatabaseService> _localize;
        private readonly IServiceProvider _rootServiceProvider;
        private readonly IOperationalSchedulerService _operationalSchedulerService;
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        #endregion Fields

        #region Constructors
        public DatabaseService(ILogger<DatabaseService> logger, IStringLocalizer<DatabaseService> localize, IServiceProvider serviceProvider, IOperationalSchedulerService operationalSchedulerService, IInterServiceSignalClient interServiceSignalClient)
        {
            _logger = logger;
            _localize = localize;
            _rootServiceProvider = serviceProvider;
            _operationalSchedulerService = operationalSchedulerService;
            _interServiceSignalClient = interServiceSignalClient;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Reset the databases in the database folder
        /// </summary>
        /// <returns>result</returns>
        public UpdateOperationInterServiceResponse ResetDatabases(ResetDatabaseInterServiceRequest request)
        {
            // The response starts empty; IsUpdated becomes true only once the reset and the
            // broadcast both finish without an exception.
            var result = new UpdateOperationInterServiceResponse();
            try
            {
                // pause service 
                _operationalSchedulerService.Stop();
                // The finally restarts the scheduler even if the reset throws. That exception then
                // reaches the outer catch, so no signal is sent and the response reports failure.
                try
                {
                    // reset the database
                    ResetDatabaseTables(request);
                }
                finally
                {
                    // resume service
                    _operationalSchedulerService.Start();
                }
                // fire interservice event for DB reset
                var signal = new DatabaseResetInterServiceSignal()
                {
                    IsOperationalDataReset = request.IsResetOperationalDataEnabled,
                    IsBigDataReset = request.IsResetBigDataEnabled
                };
                // The signal goes to every service only after a successful reset. Its id comes
                // from the signal itself, its payload is the JSON-serialized flags, and it carries
                // the same client id used to scope the reset.
                _interServiceSignalClient.SendToAll(new InterServiceSignalMessage()
                {
                    Id = signal.GetId(),
                    Payload = JsonSerializer.Serialize(signal),
                    AssociatedClientId = LaunchSettingService.GetClientId()
                });

                result.IsUpdated = true;
            }
            catch (Exception ex)
            {
                // The caller learns of a failure from IsUpdated being false and the copied
                // exception message, not from a thrown exception.
                _logger.LogError($"Exception during reseting the db, error: {ex.Message} type {ex.GetType()}");
                result.IsUpdated = false;
                result.ErrorMessage = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Perform the db reset operation
        /// </summary>
        public void ResetDatabaseTables(ResetDatabaseInterServiceRequest request)
        {
            // The client id from launch settings scopes the DatabaseManager, so only this client's
            // tables are reset.
            var clientId = LaunchSettingService.GetClientId();
            var dbManager = new DatabaseManager(clientId);
            // reset operational db
            if (request.IsResetOperationalDataEnabled == true)
            {
                // Only an explicit true on each flag triggers a reset, and the two flags are
                // checked independently.
                dbManager.ResetClientRelatedDatabaseTables(EDatabaseContext.OperationalDbContext);
            }

            // reset bigdata db
            if (request.IsResetBigDataEnabled == true)
            {
                // After the flagged resets, all database schemas are recreated or updated, even
                // when both flags are off.
                dbManager.ResetClientRelatedDatabaseTables(EDatabaseContext.BigDataDbContext);
            }

            // create again ans republish db schema
            dbManager.CreateOrUpdateAllDatabases();
        }
        #endregion Methods

        /// <summary>
        /// No signal handlers are registered here, so this listener reacts to no incoming signals.
        /// </summary>
        public void RegisterInterServiceSignalHandlers()
        {

        }
    }
}
