/*
 * Reads network interface records from the operational repository and maps them to InterfaceDTO,
 * sets their enabled flag one at a time or in batches, and bulk-inserts or updates them. Every
 * change path ends in HandleInterfaceChanges, which hands the enabled-and-up interfaces to
 * CollectService and queues SignalR signals for clients. Batch status updates pass alert false to
 * each single update, so the notification runs once for the whole batch rather than once per item.
 * Errors from single updates come back in the response DTO, while errors from bulk updates are
 * only logged.
 */
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.OperationalServices;
using Allanor.WaveManager.Server.Services.SignalRServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    public class InterfaceBL : IScopedBL, IWmBL
    {
        private readonly IMapper _mapper;
        private readonly ILogger<InterfaceBL> _logger;
        private readonly IStringLocalizer<InterfaceBL> _localize;
        private readonly IOperationnalRepository _repository;
        private readonly SignalRHandlerService _signalRHandlerService;
        private readonly CollectService _collectService;

        public int ResetOrder => 8;

        public InterfaceBL(IMapper mapper, ILogger<InterfaceBL> logger, IStringLocalizer<InterfaceBL> localize, IOperationnalRepository repository, SignalRHandlerService signalRHandlerService, CollectService collectService)
        {
            _mapper = mapper;
            _logger = logger;
            _localize = localize;
            _repository = repository;
            _signalRHandlerService = signalRHandlerService;
            _collectService = collectService;
        }

        public IEnumerable<InterfaceDTO> GetAllUpInterfaceDTOs()
        {
            // Filters on IsUp only, whatever IsEnabled holds; the Select is deferred, so each
            // interface is mapped when the caller enumerates the result.
            return _repository.GetAll<Models.Interface>().Where(itf => itf.IsUp).Select(itf => _mapper.Map<InterfaceDTO>(itf));
        }

        public InterfaceDTO GetUpInterfaceDTO(int id)
        {
            Models.Interface itf = _repository.GetById<Models.Interface>(id);
            return _mapper.Map<InterfaceDTO>(itf);
        }

        /// <summary>
        /// alert decides whether this call runs HandleInterfaceChanges itself; batch callers pass
        /// false and notify once afterwards.
        /// </summary>
        public UpdateOperationResponseDTO UpdateInterfaceStatus(int id, bool isInterfaceEnabled, bool alert = true)
        {
            UpdateOperationResponseDTO updateResponseDTO = new UpdateOperationResponseDTO();

            try
            {
                // ItemId is filled before the lookup so that the not-found and exception responses
                // still name the id they refer to.
                updateResponseDTO.ItemId = id.ToString();
                Models.Interface interfaceFound = _repository.GetById<Models.Interface>(id);
                if (interfaceFound != null)
                {
                    interfaceFound.IsEnabled = isInterfaceEnabled;
                    _repository.Update(_mapper.Map<Models.Interface>(interfaceFound));
                    updateResponseDTO.IsUpdated = true;

                    if (alert)
                    {
                        HandleInterfaceChanges();
                    }
                }
                else
                {
                    updateResponseDTO.IsUpdated = false;
                    updateResponseDTO.ErrorMessage = _localize["Interface not found!"];
                }                
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown: the caller only sees IsUpdated false and the
                // exception message.
                updateResponseDTO.IsUpdated = false;
                updateResponseDTO.ErrorMessage = ex.Message;
            }

            return updateResponseDTO;
        }

        public UpdateMultipleOperationResponseDTO UpdateMultipleInterfaceStatus(MultipleItemRequestDTO multipleInterfaceRequestDTO, bool isInterfaceEnabled)
        {
            UpdateMultipleOperationResponseDTO updateMultipleResponseDTO = new UpdateMultipleOperationResponseDTO();
            // ToArray runs every per-item update here, before HandleInterfaceChanges below, so the
            // single notification sees the final state of all items.
            updateMultipleResponseDTO.UpdateOperationResponses = multipleInterfaceRequestDTO.ItemIds
                .Select(interfaceId => UpdateInterfaceStatus(Convert.ToInt32(interfaceId), isInterfaceEnabled, false))
                .ToArray();

            // Runs even when every item failed or the id list was empty.
            HandleInterfaceChanges();

            return updateMultipleResponseDTO;
        }

        internal IEnumerable<Models.Interface> GetAllInterfaces()
        {
            return _repository.GetAll<Models.Interface>();
        }

        internal Models.Interface GetInterface(int id)
        {
            return _repository.GetById<Models.Interface>(id);
        }

        internal IEnumerable<Models.Interface> GetEnabledUpInterfaces()
        {
            return _repository.Where<Models.Interface>(itf => itf.IsEnabled && itf.IsUp);
        }

        internal void UpdateInterfaces(List<Models.Interface> newInterfaces, List<Models.Interface> updatedInterfaces)
        {
            // Both lists are written as given; if either step throws, the error is only logged,
            // and the notification and the debug log are skipped.
            try
            {
                _repository.InsertRange(newInterfaces);
                _repository.UpdateRange(updatedInterfaces);
                HandleInterfaceChanges();
                _logger.LogDebug($"Interfaces updated, new interfaces count : {newInterfaces.Count()}, updated interfaces count : {updatedInterfaces.Count()}");
            }
            catch (Exception ex)
            {
                _logger.LogError("Cannot update interfaces, error: " + ex.Message);
            }
        }

        private void HandleInterfaceChanges()
        {
            // CollectService receives a fresh list of interfaces that are both enabled and up,
            // then an InterfaceUpdated signal is queued.
            _collectService.HandleInterfaceChanges(GetEnabledUpInterfaces().ToList());
            _signalRHandlerService.AddSignal(new InterfaceUpdatedServerSignal());

            // All is true on an empty set, so NoInterfaceSelected is also raised when no
            // interfaces are stored at all.
            if (_repository.GetAll<Models.Interface>().All(itf => !itf.IsEnabled))
            {
                _signalRHandlerService.AddSignal(new NoInterfaceSelectedServerSignal());
            }
        }

        /// <inheritdoc/>
        public void Reset()
        {
            // Deleting every stored interface before notifying means CollectService receives an
            // empty list and NoInterfaceSelected is raised.
            _repository.DeleteAll<Models.Interface>(Models.Interface.IsIdAutoGenerated);
            HandleInterfaceChanges();
        }
    }
}
