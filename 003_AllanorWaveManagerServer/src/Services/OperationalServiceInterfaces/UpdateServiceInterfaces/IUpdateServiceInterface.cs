/*
 * Declares the update service contract: a synchronous handler for update list changes, plus an
 * asynchronous call that creates several IP address updates from one request.
 */
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Updates;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.UpdateServiceInterfaces
{
    public interface IUpdateServiceInterface : IOperationalServiceInterface, IInterServiceHttpInterface
    {
        void HandleUpdateListChanges(ApplicationContext applicationContext);
        /// <summary>
        /// Takes a shared DTO rather than an inter-service request type, and returns a shared
        /// confirmation DTO.
        /// </summary>
        Task<CreateMultipleOperationResponseDTO> CreateMultipleIPAddressUpdatesAsync(ApplicationContext applicationContext, MultipleLocalIPAddressUpdateRequestDTO dto);
    }
}
