/*
 * Serves the stored Function rows to callers as FunctionDTOs, reading them from the operational
 * repository and converting each with AutoMapper. For chart colors, current associations and
 * current mesh links, a method first loads the Function by id to get its ProductId, then hands the
 * product and function ids to CollectService. The internal write methods insert, update or delete
 * Function rows and then queue a FunctionUpdatedServerSignal through SignalRHandlerService. Reset
 * clears every Function row and queues no signal.
 */
using AutoMapper;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Common;
using Allanor.WaveManager.Server.Services.OperationalServices;
using Allanor.WaveManager.Server.Services.SignalRServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Identity.UI.Services;
using Allanor.WaveManager.Shared.SignalR;


namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    public class FunctionBL : IScopedBL, IWmBL
    {
        #region Fields

        private readonly IMapper _mapper;
        private readonly ILogger<FunctionBL> _logger;
        private readonly IStringLocalizer<FunctionBL> _localize;
        private readonly IOperationnalRepository _repository;
        private readonly SignalRHandlerService _signalRHandlerService;
        private readonly CollectService _collectService;

        #endregion

        #region IWm properties

        public int ResetOrder => 9;

        #endregion

        #region constructor

        public FunctionBL(IMapper mapper, ILogger<FunctionBL> logger, IStringLocalizer<FunctionBL> localize,
            IOperationnalRepository repository, SignalRHandlerService signalRHandlerService,
            CollectService collectService)
        {
            _mapper = mapper;
            _logger = logger;
            _localize = localize;
            _repository = repository;
            _signalRHandlerService = signalRHandlerService;
            _collectService = collectService;
        }

        #endregion

        #region public functions

        /// <summary>
        /// Select is lazy, so each Function is mapped to a FunctionDTO only when the caller
        /// enumerates the result.
        /// </summary>
        public IEnumerable<FunctionDTO> GetAllFunctionDTOs() =>
            _repository.GetAll<Function>().Select(function => _mapper.Map<FunctionDTO>(function));

        public FunctionDTO GetFunctionDTO(int id)
        {
            var function = _repository.GetById<Function>(id);
            return _mapper.Map<FunctionDTO>(function);
        }

        /// <summary>
        /// Filters on ProductId alone: the lambda goes to the repository's Where, and the matching
        /// rows are mapped lazily as the result is enumerated.
        /// </summary>
        public IEnumerable<FunctionDTO> GetFilteredFunctionDTOs(FilteredFunctionRequestDTO functionRequestDTO) =>
            _repository.Where<Function>(function =>
                function.ProductId == functionRequestDTO.ProductId).Select(function => _mapper.Map<FunctionDTO>(function));

        /// <summary>
        /// The response always carries the function id as a string. IsUpdated is true only when the
        /// function exists and CollectService reports success. The color is passed to
        /// CollectService and is not written through the repository here.
        /// </summary>
        public UpdateOperationResponseDTO UpdateFunctionChartColor(int functionId, string functionChartColor)
        {
            UpdateOperationResponseDTO responseDTO = new UpdateOperationResponseDTO();

            try
            {
                responseDTO.ItemId = functionId.ToString();
                // Starts at false, so an unknown id returns a not-updated response with no error
                // message.
                responseDTO.IsUpdated = false;
                var function = _repository.GetById<Function>(functionId);
                if (function != null)
                {
                    responseDTO.IsUpdated = _collectService.UpdateFunctionChartColor(function.ProductId, function.Id, functionChartColor);
                }
            }
            catch (Exception ex)
            {
                // Any exception, from the lookup or from CollectService, is turned into a
                // not-updated response carrying the exception message instead of being rethrown.
                responseDTO.IsUpdated = false;
                responseDTO.ErrorMessage = ex.Message;
            }
            
            return responseDTO;
        }

        /// <summary>
        /// The function is loaded first because CollectService needs its ProductId as well as the
        /// function id. An unknown id gives an empty list, not null.
        /// </summary>
        public async Task<IEnumerable<CurrentAssociationDTO>> GetCurrentAssociationDTOs(int functionId)
        {
            var function = _repository.GetById<Function>(functionId);
            if (function != null)
            {
                var currentAssociations = await _collectService.GetCurrentAssociations(function.ProductId, functionId);
                return currentAssociations.Select(currentAssociation =>
                    _mapper.Map<CurrentAssociationDTO>(currentAssociation));
            }
            else
            {
                return new List<CurrentAssociationDTO>();
            }
        }

        /// <summary>
        /// Uses the same lookup pattern as GetCurrentAssociationDTOs: it resolves ProductId first
        /// and returns an empty list for an unknown id.
        /// </summary>
        public async Task<IEnumerable<CurrentMeshLinkDTO>> GetCurrentMeshLinkDTOs(int functionId)
        {
            var function = _repository.GetById<Function>(functionId);
            if (function != null)
            {
                var currentMeshLinks = await _collectService.GetCurrentMeshLinks(function.ProductId, functionId);
                return currentMeshLinks.Select(currentMeshLin =>
                    _mapper.Map<CurrentMeshLinkDTO>(currentMeshLin));
            }
            else
            {
                return new List<CurrentMeshLinkDTO>();
            }
        }

        #endregion

        #region internal functions

        internal IEnumerable<Function> GetAllFunctions() => _repository.GetAll<Function>();

        internal Function GetFunction(int id) => _repository.GetById<Function>(id);
        /// <summary>
        /// Returns the first row that matches, or null when none does. When several rows match,
        /// which one comes back depends on the order the repository returns them in.
        /// </summary>
        internal Function GetFilteredFunction(System.Linq.Expressions.Expression<Func<Function, bool>> filterExpression) => 
            _repository.Where(filterExpression).FirstOrDefault();

        /// <summary>
        /// Each write method calls HandleFunctionDataChanges only after the repository call
        /// returns. So if the repository throws, no signal is queued.
        /// </summary>
        internal void AddMultipleFunctions(IEnumerable<Function> functions)
        {
            _repository.InsertRange<Function>(functions);
            HandleFunctionDataChanges();
        }

        internal void UpdateFunction(Function function)
        {
            _repository.Update<Function>(function);
            HandleFunctionDataChanges();
        }

        /// <summary>
        /// Removes every Function whose ProductId equals productId. The change signal is queued
        /// even when no rows matched.
        /// </summary>
        internal void RemoveProductFunctions(string productId)
        {
            _repository.DeleteWhere<Function>(function => function.ProductId == productId);
            HandleFunctionDataChanges();
        }

        #endregion

        #region private functions

        /// <summary>
        /// The signal has no payload, so clients learn only that functions changed, not which ones.
        /// </summary>
        private void HandleFunctionDataChanges()
        {
            _signalRHandlerService.AddSignal(new FunctionUpdatedServerSignal());
        }

        #endregion

        #region IWmBL functions

        /// <summary>
        /// Deletes all Function rows and passes Function.IsIdAutoGenerated to the repository.
        /// Unlike the other write methods, it queues no change signal.
        /// </summary>
        public void Reset()
        {
            _repository.DeleteAll<Function>(Function.IsIdAutoGenerated);
        }

        #endregion
    }
}
