/*
 * Writes and removes log records of any BaseBigDataModel type in the big-data repository. The two
 * async methods catch every exception, log its message and type, and complete normally, so a
 * caller awaiting them cannot tell a failed insert or delete from a successful one. The
 * synchronous AddLog does not catch, so its exceptions reach the caller.
 */
using System.Linq.Expressions;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices
{
    public class LogBL : IWmWorkerBL
    {
        private readonly ILogger<LogBL> _logger;
        private readonly IBigDataRepository _repository;

        public LogBL(ILogger<LogBL> logger, IBigDataRepository repository)
        {
            _logger = logger;
            _repository = repository;
        }


        internal async Task AddMultipleLogsAsync<MODEL>(IEnumerable<MODEL> logs) where MODEL : BaseBigDataModel
        {
            try
            {
                await _repository.InsertRangeAsync(logs);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Exception during inserting logs to the database, error: {ex.Message} type {ex.GetType()}");
            }
        }

        internal void AddLog<MODEL>(MODEL log) where MODEL : BaseBigDataModel
        {
            _repository.Insert(log);
        }

        /// <summary>
        /// Deletes all records of MODEL that match the filter in one repository call.
        /// </summary>
        internal async Task RemoveFilteredLogsAsync<MODEL>(Expression<Func<MODEL, bool>> filterExpression) where MODEL : BaseBigDataModel
        {
            try
            {
                await _repository.DeleteWhereAsync(filterExpression);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Exception during removing logs from the database, error: {ex.Message} type {ex.GetType()}");
            }
        }
    }
}
