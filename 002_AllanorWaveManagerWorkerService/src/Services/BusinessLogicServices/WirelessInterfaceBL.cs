/*
 * Applies inserts, updates and deletes of wireless interfaces and associated clients through the
 * operational repository, then calls a matching change handler after each write. Writes to
 * associated clients end in a broadcast to all receivers. Bulk changes send a plain "associated
 * client updated" signal, while status updates send one that lists each client's MAC address and
 * current status. Each broadcast wraps the JSON-serialized signal in a message that carries the
 * signal's id and this process's client id from the launch settings. The repository call runs
 * before the handler, so a write that throws sends no signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices
{
    public class WirelessInterfaceBL : IWmWorkerBL
    {
        private readonly ILogger<WirelessInterfaceBL> _logger;
        private readonly IStringLocalizer<WirelessInterfaceBL> _localize;
        
        private readonly IOperationalRepository _repository;
        
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        

        public WirelessInterfaceBL(ILogger<WirelessInterfaceBL> logger, IStringLocalizer<WirelessInterfaceBL> localize, IOperationalRepository repository, IInterServiceSignalClient interServiceSignalClient)
        {
            _logger = logger;
            _localize = localize;
            _repository = repository;
            _interServiceSignalClient = interServiceSignalClient;
        }
        
        // CRUD for DataSet

        internal IEnumerable<T> GetAllWirelessItems<T>() where T : class
            => _repository.GetAll<T>();

        /// <summary>
        /// Supplies an EF Core Include of WirelessElement for the repository to apply, so the
        /// matching interfaces come back with their element loaded.
        /// </summary>
        internal IEnumerable<WirelessInterface> GetFullFilteredWirelessInterfaces(Expression<Func<WirelessInterface, bool>> filterExpression)
            => _repository.IncludeWhere(
                filterExpression,
                q => q.Include(wi => wi.WirelessElement)
            );


        internal void AddMultipleWirelessInterfaces(IEnumerable<WirelessInterface> wirelessInterfaces)
        {
            _repository.InsertRange(wirelessInterfaces);
            
            HandleWirelessInterfaceDataChanges();
        }

        /// <summary>
        /// Takes the status-specific handler path, which receives the updated list itself, unlike
        /// the general update below.
        /// </summary>
        internal void UpdateMultipleWirelessInterfaceStatuses(List<WirelessInterface> wirelessInterfaces)
        {
            _repository.UpdateRange(wirelessInterfaces);
            
            HandleWirelessInterfaceStatusChanges(wirelessInterfaces);
        }
        
        internal void UpdateMultipleWirelessInterfaces(List<WirelessInterface> wirelessInterfaces)
        {
            _repository.UpdateRange(wirelessInterfaces);
            
            HandleWirelessInterfaceDataChanges();
        }

        internal void DeleteMultipleWirelessInterfaces(List<WirelessInterface> wirelessInterfaces)
        {
            _repository.DeleteRange(wirelessInterfaces);
            
            HandleWirelessInterfaceDataChanges();
        }

        internal void AddMultipleAssociatedClients(IEnumerable<AssociatedClient> associatedClients)
        {
            _repository.InsertRange(associatedClients);
            
            HandleAssociatedClientDataChanges();
        }
        
        /// <summary>
        /// The broadcast reads MacAddress and CurrentStatus from these same objects, not from the
        /// database, so the list must already hold the new status values.
        /// </summary>
        internal void UpdateMultipleAssociatedClientStatuses(List<AssociatedClient> associatedClients)
        {
            _repository.UpdateRange(associatedClients);
            
            HandleAssociatedClientStatusChanges(associatedClients);
        }

        /// <summary>
        /// Deletes each associated client whose current status names this product. Clients with a
        /// null CurrentStatus are kept because the null check short-circuits. For example, with
        /// productId "P1", a client whose status has ProductId "P1" is removed and a client without
        /// a status stays. The broadcast is sent even when nothing matched.
        /// </summary>
        internal void PrepareProductDeletion(string productId)
        {
            _repository.NestedDeleteWhere<AssociatedClient>(ac => ac.CurrentStatus != null && ac.CurrentStatus.ProductId == productId);
            
            HandleAssociatedClientDataChanges();
        }
        
        /// <summary>
        /// Same as the product case but keyed on the wireless interface id. Clients with a null
        /// CurrentStatus are never removed here.
        /// </summary>
        internal void PrepareWirelessInterfaceDeletion(int wirelessInterfaceId)
        {
            _repository.NestedDeleteWhere<AssociatedClient>(ac => ac.CurrentStatus != null && ac.CurrentStatus.WirelessInterfaceId == wirelessInterfaceId);
            
            HandleAssociatedClientDataChanges();
        }

        
        
        // Other Functions

        internal void RemoveFilteredWirelessInterfaces(Expression<Func<WirelessInterface, bool>> filterExpression)
        {
            _repository.DeleteWhere(filterExpression);

            HandleWirelessInterfaceDataChanges();
        }
        
        /// <summary>
        /// Deletes associated clients matching the caller's filter, then broadcasts the generic
        /// update signal.
        /// </summary>
        internal void RemoveNestedFilteredAssociatedClients(Expression<Func<AssociatedClient, bool>> filterExpression)
        {
            _repository.NestedDeleteWhere(filterExpression);

            HandleAssociatedClientDataChanges();
        }

        internal void HandleWirelessInterfaceDataChanges()
        {
        }

        private void HandleWirelessInterfaceStatusChanges(List<WirelessInterface> updatedWirelessInterfaces)
        {
        }
        
        /// <summary>
        /// Builds a new update signal and uses its GetId value as the message id. It serializes the
        /// signal into the payload and stamps the launch-settings client id before sending to all
        /// receivers.
        /// </summary>
        internal void HandleAssociatedClientDataChanges()
        {
            var outdatedSignal = new AssociatedClientUpdatedInterServiceSignal();
            var interServiceOutdatedSignalMessage = new InterServiceSignalMessage
            {
                Id = outdatedSignal.GetId(),
                Payload = JsonSerializer.Serialize(outdatedSignal),
                AssociatedClientId = LaunchSettingService.GetClientId()
            };
            
            _interServiceSignalClient.SendToAll(interServiceOutdatedSignalMessage);
        }

        /// <summary>
        /// Projects each updated client to a MAC-address and status pair, and ToList materializes
        /// the pairs before serialization. An empty input list still sends a signal, with an empty
        /// Statuses list.
        /// </summary>
        private void HandleAssociatedClientStatusChanges(List<AssociatedClient> updatedAssociatedClients)
        {
            var outdatedSignal = new AssociatedClientStatusUpdatedInterServiceSignal
            {
                Statuses = updatedAssociatedClients.Select(ac =>
                    new AssociatedClientStatusInterServiceSignalItem
                    {
                        ClientMacAddress = ac.MacAddress,
                        Status = ac.CurrentStatus
                        
                    }
                ).ToList()
            };
            // Uses the same envelope as the generic signal, so receivers tell the two kinds apart
            // only by Id and payload.
            var interServiceOutdatedSignalMessage = new InterServiceSignalMessage
            {
                Id = outdatedSignal.GetId(),
                Payload = JsonSerializer.Serialize(outdatedSignal),
                AssociatedClientId = LaunchSettingService.GetClientId()
            };
            
            _interServiceSignalClient.SendToAll(interServiceOutdatedSignalMessage);
        }
    }
}
