namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.BigDataServices
{
    /// <summary>
    /// Periodic retention of the big data: old records are deleted or archived, expired temporary
    /// files are removed.
    /// </summary>
    public interface IBigDataService : IOperationalService
    {
        public Task ManageBigDataAsync ();

        public Task CleanOldBigDataAsync ();

        public Task ArchiveOldBigDataAsync ();

        public Task CleanExpiredTemporaryFilesAsync ();
    }
}
