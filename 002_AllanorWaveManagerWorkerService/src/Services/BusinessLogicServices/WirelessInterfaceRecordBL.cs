/*
 * Writes and prunes wireless interface records and roaming records in the big-data repository.
 * Inserts go straight to the repository and let exceptions reach the caller. The async filtered
 * deletes catch any exception, log its message and type, and return normally, so a caller cannot
 * tell a failed delete from a successful one.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices
{
    public class WirelessInterfaceRecordBL: IWmWorkerBL
    {
        private readonly ILogger<WirelessInterfaceRecordBL> _logger;
        private readonly IBigDataRepository _repository;

        public WirelessInterfaceRecordBL(ILogger<WirelessInterfaceRecordBL> logger, IBigDataRepository repository)
        {
            _logger = logger;
            _repository = repository;
        }

        #region CRUD functions

        internal void AddRecords(List<WirelessInterfaceRecord> wirelessInterfaceRecords) => _repository.InsertRange(wirelessInterfaceRecords);

        /// <summary>
        /// Awaiting inside the try routes the repository's exceptions into the catch. Callers must
        /// await the returned task for the delete to have finished.
        /// </summary>
        internal async Task RemoveFilteredWirelessInterfaceRecordsAsync(Expression<Func<WirelessInterfaceRecord, bool>> filterExpression)
        {
            try
            {
                await _repository.DeleteWhereAsync(filterExpression);
            }
            catch (Exception e)
            {
                _logger.LogError($"Exception during removing filtered wireless interface records from the database, error: {e.Message} type {e.GetType()}");
            }
        }
        
        internal void AddRoamingRecords(List<RoamingRecord> roamingRecords) => _repository.InsertRange(roamingRecords);
        
        /// <summary>
        /// Follows the same catch-and-log pattern as the record delete, applied to roaming records.
        /// </summary>
        internal async Task RemoveFilteredRoamingRecordsAsync(Expression<Func<RoamingRecord, bool>> filterExpression)
        {
            try
            {
                await _repository.DeleteWhereAsync(filterExpression);
            }
            catch (Exception e)
            {
                _logger.LogError($"Exception during removing filtered product records from the database, error: {e.Message} type {e.GetType()}");
            }
        }

        #endregion
    }
}
