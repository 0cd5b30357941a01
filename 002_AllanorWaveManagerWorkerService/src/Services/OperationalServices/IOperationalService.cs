namespace Allanor.WaveManager.WorkerService.Services.OperationalServices
{
    /// <summary>
    /// base service for all service in worker service
    /// </summary>
    public interface IOperationalService
    {
        /// <summary>
        /// Position in the initialization sequence; changing it changes which services are ready
        /// before others.
        /// </summary>
        int InitializationOrder { get; }

        string Name { get; }

        void Initialize ();

        void Start ();

        void Stop ();
    }
}
