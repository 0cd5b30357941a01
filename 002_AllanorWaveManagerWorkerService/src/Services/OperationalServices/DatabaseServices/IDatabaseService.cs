/*
 * Declares a single synchronous database reset driven by an inter-service request. It does not
 * extend IOperationalService, so it has no InitializationOrder and no Initialize, Start or Stop
 * members.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Communication.Services.InterServices;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.DatabaseServices
{
    public interface IDatabaseService : IInterServiceSignalListener
    {
        public UpdateOperationInterServiceResponse ResetDatabases (ResetDatabaseInterServiceRequest request);
    }
}
