/*
 * Serves stored function records as DTOs and groups them into per-function chart series, filtered
 * by an optional date range and sorted by production time. Each DTO also gets a chart color looked
 * up by the record's BSsid, and each series gets a color looked up by its function id. Both
 * lookups use in-memory dictionaries that are filled on first request. This class never removes
 * entries from them, so a color changed after its first lookup keeps its cached value for the life
 * of this instance. The internal methods insert records and delete them by product and cutoff time
 * or by age alone; delete failures are logged and not rethrown.
 */
using AutoMapper;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.SignalRServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Identity.UI.Services;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.DTO;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    public class FunctionRecordBL : IScopedBL, IWmBL
    {
        #region Properties 

        /// <summary>
        /// Maps a function id to its chart color. When no function is found, an empty string is
        /// stored, so unknown ids are not queried again.
        /// </summary>
        private Dictionary<int, string> _functionId2FunctionChartColors { get; set; } = new Dictionary<int, string>();
        /// <summary>
        /// Maps a BSsid to the chart color of the matching access-point function, or to an empty
        /// string when no match was found.
        /// </summary>
        private Dictionary<string, string> _bssid2BssidChartColors { get; set; } = new Dictionary<string, string>();

        #endregion

        #region Fields

        private readonly IMapper _mapper;
        private readonly ILogger<FunctionRecordBL> _logger;
        private readonly IStringLocalizer<FunctionRecordBL> _localize;
        private readonly FunctionBL _functionBL;
        private readonly ElementBL _elementBL;
        private readonly IOperationnalRepository _repository;
        private readonly SignalRHandlerService _signalRHandlerService;

        #endregion

        #region IWm properties

        public int ResetOrder => 5;

        #endregion

        #region constructor

        public FunctionRecordBL(IMapper mapper, ILogger<FunctionRecordBL> logger, IStringLocalizer<FunctionRecordBL> localize,
            IOperationnalRepository repository, SignalRHandlerService signalRHandlerService,
            ElementBL elementBL, FunctionBL functionBL)
        {
            _mapper = mapper;
            _logger = logger;
            _localize = localize;
            _repository = repository;
            _signalRHandlerService = signalRHandlerService;
            _elementBL = elementBL;
            _functionBL = functionBL;
        }

        #endregion

        #region public functions

        /// <summary>
        /// Every record goes through GetMappedFunctionRecordDTO, so each BSsid not yet cached
        /// triggers an element lookup and possibly a function lookup.
        /// </summary>
        public IEnumerable<FunctionRecordDTO> GetAllFunctionRecordDTOs() =>
            _repository.GetAll<FunctionRecord>().Select(functionRecord => GetMappedFunctionRecordDTO(functionRecord));

        /// <summary>
        /// Returns null for an unknown id instead of mapping a missing record.
        /// </summary>
        public FunctionRecordDTO GetFunctionRecordDTO(int id)
        {
            var functionRecord = _repository.GetById<FunctionRecord>(id);
            if (functionRecord != null)
            {
                return GetMappedFunctionRecordDTO(functionRecord);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds one series for the requested function from records with that FunctionId and a
        /// non-null Value. DateFrom and DateTo are optional bounds, both inclusive. For example,
        /// with DateFrom set and DateTo null, only the lower bound applies.
        /// </summary>
        public FunctionRecordSerieDTO GetFilteredFunctionRecordDTOs(FilteredFunctionRecordRequestDTO functionRecordRequestDTO)
        {
            Function? function = _functionBL.GetFunction(functionRecordRequestDTO.FunctionId);

            if (function != null)
            {
                //quicker filtering then Func<> since it is integrally managed at SQL level
                var filteredFunctionRecords = _repository.Where<FunctionRecord>(functionRecord =>
                    functionRecordRequestDTO.FunctionId == functionRecord.FunctionId
                    && (!functionRecordRequestDTO.DateFrom.HasValue ||
                        functionRecord.ProductionDateTime_Utc >= functionRecordRequestDTO.DateFrom)
                    && (!functionRecordRequestDTO.DateTo.HasValue ||
                        functionRecord.ProductionDateTime_Utc <= functionRecordRequestDTO.DateTo)
                    && functionRecord.Value != null);

                // ProductId comes from the loaded Function, and ChartColor from the function-color
                // cache. The records are sorted by ProductionDateTime_Utc in ascending order
                // before mapping.
                return new FunctionRecordSerieDTO
                {
                    ProductId = function.ProductId,
                    FunctionId = functionRecordRequestDTO.FunctionId,
                    ChartColor = this.GetFunctionRecordChartColor(functionRecordRequestDTO.FunctionId),
                    Datas = filteredFunctionRecords.OrderBy(functionRecord => functionRecord.ProductionDateTime_Utc)
                        .Select(functionRecord => GetMappedFunctionRecordDTO(functionRecord)).ToList()
                };
            }
            else //Not existing function id, return empty function record serie
            {
                // For an unknown function, only FunctionId and an empty Datas list are set;
                // ProductId and ChartColor are not assigned.
                return new FunctionRecordSerieDTO()
                {
                    FunctionId = functionRecordRequestDTO.FunctionId,
                    Datas = new List<FunctionRecordDTO>()
                };
            }
        }

        /// <summary>
        /// Adds one series per requested id, in request order, all using the same date range. Each
        /// id runs its own lookup and query, so a duplicated id yields a duplicated series.
        /// </summary>
        public MultipleFunctionRecordSerieDTO GetMultipleFunctionRecordSerieDTOs(
            MultipleFilteredFunctionRecordRequestDTO functionRecordRequestDTO)
        {
            MultipleFunctionRecordSerieDTO multipleFunctionRecordSerieDTO = new MultipleFunctionRecordSerieDTO();

            foreach (int functionId in functionRecordRequestDTO.FunctionIds)
            {
                multipleFunctionRecordSerieDTO.Series.Add(GetFilteredFunctionRecordDTOs(new FilteredFunctionRecordRequestDTO()
                {
                    FunctionId = functionId,
                    DateFrom = functionRecordRequestDTO.DateFrom,
                    DateTo = functionRecordRequestDTO.DateTo
                }));
            }

            return multipleFunctionRecordSerieDTO;
        }

        #endregion

        #region internal functions

        /// <summary>
        /// Inserts the record as given. Unlike the FunctionBL write methods, this queues no SignalR
        /// signal.
        /// </summary>
        internal void AddFunctionRecord(FunctionRecord? functionRecord)
        {
            _repository.Insert<FunctionRecord>(functionRecord);
        }

        /// <summary>
        /// AutoMapper fills the DTO first, then BSsidChartColor is overwritten with the color from
        /// the BSsid cache.
        /// </summary>
        internal FunctionRecordDTO GetMappedFunctionRecordDTO(FunctionRecord functionRecord)
        {
            var functionRecordDTO = _mapper.Map<FunctionRecordDTO>(functionRecord);
            functionRecordDTO.BSsidChartColor = GetFunctionRecordBSsidChartColor(functionRecord.BSsid);
            return functionRecordDTO;
        }

        internal string GetFunctionRecordChartColor(int functionId)
        {
            // Example: the first call for id 7 queries FunctionBL and stores the color, or an
            // empty string; later calls for 7 read the dictionary only.
            if (!_functionId2FunctionChartColors.ContainsKey(functionId))
            {
                _functionId2FunctionChartColors[functionId] = _functionBL.GetFilteredFunction((f => f.Id == functionId))?.ChartColor ?? string.Empty;
            }

            return _functionId2FunctionChartColors[functionId];
        }

        internal string GetFunctionRecordBSsidChartColor(string functionRecordBSsid)
        {
            // functionRecordBSsid must not be null, because Dictionary.ContainsKey throws
            // ArgumentNullException on a null key.
            if (!_bssid2BssidChartColors.ContainsKey(functionRecordBSsid))
            {
                // The empty placeholder is stored before the lookups. If no element or function
                // matches, the BSsid stays cached as empty and is not looked up again.
                _bssid2BssidChartColors[functionRecordBSsid] = string.Empty;
                // An access point is found by matching an element's MACAddress to the record's
                // BSsid; the first match is used.
                Element? apElement = _elementBL.GetFilteredElement(e => e.MACAddress == functionRecordBSsid);
                if (apElement != null)
                {
                    // The color is taken only from a function that both belongs to that element
                    // and has the same BSsid.
                    Function? function = _functionBL.GetFilteredFunction(f =>
                        f.ElementId == apElement.Id && f.BSsid == functionRecordBSsid);
                    if (function != null)
                    {
                        _bssid2BssidChartColors[functionRecordBSsid] = function.ChartColor;

                    }
                }
            }

            return _bssid2BssidChartColors[functionRecordBSsid];

        }


        /// <summary>
        /// Deletes only this product's records produced at or before the deletion time, so records
        /// with a later timestamp are kept. Exceptions are logged and swallowed, so the caller
        /// cannot tell whether the delete failed.
        /// </summary>
        internal void RemoveProductFunctionRecords(string productId, DateTime productDeletionDateTime_Utc)
        {
            try
            {
                _repository.DeleteWhere<FunctionRecord>(functionRecord =>
                    functionRecord.ProductId == productId && functionRecord.ProductionDateTime_Utc <=
                    productDeletionDateTime_Utc);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Exception during removing product function records from the database, error: {ex.Message} type {ex.GetType()}");
            }
        }

        internal void RemoveOutdatedFunctionRecords(DateTime dateTime)
        {
            try
            {
                // The cutoff is inclusive across all products: any record produced at exactly
                // dateTime is removed as well.
                _repository.DeleteWhere<FunctionRecord>(functionRecord => functionRecord.ProductionDateTime_Utc <= dateTime);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Exception during removing outdated function records from the database, error: {ex.Message} type {ex.GetType()}");
            }
        }

        #endregion

        #region IWmBL functions

        public void Reset()
        {
            // Deletes every FunctionRecord row and passes FunctionRecord.IsIdAutoGenerated to the
            // repository. The two color caches are not cleared here.
            _repository.DeleteAll<FunctionRecord>(FunctionRecord.IsIdAutoGenerated);
        }

        #endregion
    }
}
