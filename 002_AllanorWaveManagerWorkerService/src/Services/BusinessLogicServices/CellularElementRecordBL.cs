/*
 * Thin wrapper that writes and deletes CellularElementRecord rows through the big-data repository.
 * Inserts run synchronously and let any exception reach the caller, while filtered deletes are
 * awaited and swallow their errors.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;

public class CellularElementRecordBL : IWmWorkerBL
{
    private readonly ILogger<CellularElementRecordBL> _logger;
    private readonly IBigDataRepository _repository;

    public CellularElementRecordBL(ILogger<CellularElementRecordBL> logger, IBigDataRepository repository)
    {
        _logger = logger;
        _repository = repository;
    }

    internal void AddRecords(List<CellularElementRecord> cellularElementRecords)
    {
        _repository.InsertRange(cellularElementRecords);
    }

    /// <summary>
    /// Any exception from the delete is caught and logged with its message and type, so the
    /// returned task still completes and the caller cannot tell whether rows were removed.
    /// </summary>
    internal async Task RemoveFilteredCellularElementRecordsAsync(Expression<System.Func<CellularElementRecord, bool>> filterExpression)
    {
        try
        {
            await _repository.DeleteWhereAsync(filterExpression);
        }
        catch(Exception ex)
        {
            _logger.LogError($"Exception during removing filtered cellular element records from the database, error: {ex.Message} type {ex.GetType()}");
        }
    }
}
