using System.Linq.Expressions;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;

/// <summary>
/// Service for the bandwith record business logic
/// </summary>
public class BandwidthRecordBL : IWmWorkerBL
{
    #region Fields 
    private readonly ILogger<BandwidthRecordBL> _logger;
    private readonly IBigDataRepository _repository;
    #endregion Fields

    #region Constructors 
    /// <summary>
    /// Instantiate a new instance of <see cref="BandwidthRecordBL"/>
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="repository"></param>
    public BandwidthRecordBL(ILogger<BandwidthRecordBL> logger, IBigDataRepository repository)
    {
        _logger = logger;
        _repository = repository;
    }
    #endregion Constructors 

    /// <summary>
    /// Add a list of bandwidth records.
    /// </summary>
    /// <param name="bandwidthRecords">bandwidth records</param>
    internal void AddRecords(List<BandwidthRecord> bandwidthRecords)
    {
        // The list is handed to the repository unchanged. Any checks on empty or duplicate input
        // are left to the repository.
        _repository.InsertRange(bandwidthRecords);
    }

    /// <summary>
    /// Removes the filtered bandwidth records based on provided filter expression
    /// </summary>
    /// <param name="filterExpression">filter expression</param>
    /// <returns>task</returns>
    internal async Task RemoveFilteredBandwidthRecordsAsync(Expression<Func<BandwidthRecord, bool>> filterExpression)
    {
        // remove all records filtered out by the expression 
        try
        {
            // The delete runs against the repository as one call that matches every record the
            // expression selects. An expression that matches nothing deletes nothing.
            await _repository.DeleteWhereAsync(filterExpression);
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, so the returned task completes normally even when
            // the delete failed. Callers cannot tell a failed delete from a successful one.
            _logger.LogError($"Exception during removing filtered bandwidth records from the database, error: {ex.Message} type {ex.GetType()}");
        }
    }
}
