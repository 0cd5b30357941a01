/*
 * Cleans up temporary files whose expiration time has passed. Every expired row is found with a
 * single cutoff time. The stored object for each is deleted concurrently through the client
 * manager, and the database row is removed only when that deletion reports IsDeleted, so rows
 * whose object deletion fails stay for a later run.
 */
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Data.Models;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices
{
    public class TemporaryFileBL : IWmWorkerBL
    {
        private readonly ILogger<TemporaryFileBL> _logger;
        private readonly IStringLocalizer<TemporaryFileBL> _localize;
        private readonly IOperationalRepository _repository;
        private readonly IClientManagerInterface _clientManagerInterface;

        public TemporaryFileBL(ILogger<TemporaryFileBL> logger, IStringLocalizer<TemporaryFileBL> localize, IOperationalRepository repository, IClientManagerInterface clientManagerInterface)
        {
            _logger = logger;
            _localize = localize;
            _repository = repository;
            _clientManagerInterface = clientManagerInterface;
        }

        internal async Task RemoveExpiredTemporaryFilesAsync()
        {
            try
            {
                DateTime currentDateTime_Utc = DateTime.UtcNow;
                // The comparison is strict, so a file that expires exactly at the cutoff waits for
                // the next run.
                List<TemporaryFile> expiredTemporaryFiles = _repository.Where<TemporaryFile>(tf => tf.ExpirationDateTime_Utc < currentDateTime_Utc);

                List<Task> deletionTasks = new List<Task>();
                // One Task.Run per file, all started at once, so repository Delete calls can run
                // concurrently on different threads.
                deletionTasks.AddRange(expiredTemporaryFiles.Select(etf => Task.Run(async () =>
                {
                    var fileDeletionResponse = await _clientManagerInterface.DeleteFileAsync(etf.ObjectKey);
                    if (fileDeletionResponse.IsDeleted)
                    {
                        _repository.Delete(etf);
                    }
                })));

                // WhenAll waits for every deletion and then rethrows if any failed. The catch logs
                // that exception, while the successful deletions have already been applied.
                await Task.WhenAll(deletionTasks);
            }
            catch (Exception ex)
            {
                _logger.LogError("Exception during removing expired temporary files, error: " + ex.Message);
            }
        }
    }
}
