using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Communication.Services.InterServices;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.DatabaseServiceInterfaces;

/// <summary>
/// Interface defining the contract for Database inter-service communication
/// </summary>
public interface IDatabaseServiceInterface : IOperationalServiceInterface, IInterServiceHttpInterface
{
    /// <summary>
    /// Inter-service request to reset database
    /// </summary>
    Task<UpdateOperationInterServiceResponse> ResetDatabaseAsync(ApplicationContext applicationContext, ResetDatabaseInterServiceRequest request);
}
