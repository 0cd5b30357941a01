using Allanor.WaveManager.Data.Services.DatabaseManagerServices;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices
{
    /// <summary>
    /// Define the Operational service that manage collect and equipment status
    /// </summary>
    public class OperationalHostedService : IHostedService
    {
        /// <summary>
        /// Local logger
        /// </summary>
        private readonly ILogger<OperationalHostedService> _logger;

        /// <summary>
        /// The service which manage all operational services such as Discovery, Collect, ...
        /// </summary>
        private readonly IOperationalSchedulerService _operationalSchedulerService;

        /// <summary>
        /// Initialize a new instance of <see cref="OperationalHostedService"/>
        /// </summary>
        /// <param name="logger">Thr logger</param>
        /// <param name="operationalSchedulerService">The operational service scheduler instance</param>
        public OperationalHostedService(ILogger<OperationalHostedService> logger, IOperationalSchedulerService operationalSchedulerService)
        {
            _logger = logger;
            _operationalSchedulerService = operationalSchedulerService;
        }

        /// <summary>
        /// Triggered when the application host is ready to start the service.
        /// </summary>
        /// <param name="cancellationToken">Indicates that the start process has been aborted.</param>
        public Task StartAsync(CancellationToken cancellationToken)
        {
            // The client identifier is read again here rather than passed in, so it must resolve
            // to the same value Program.Main checked before building the host.
            string inputClientId = LaunchSettingService.GetClientId();
            if (!string.IsNullOrEmpty(inputClientId))
            {
                // Validate WaveManager databases
                DatabaseManager dbManager = new DatabaseManager(inputClientId);
                // Databases are verified before any operational service starts; exit code 60
                // matches the code Program.Main returns for a failed database check.
                if (dbManager.AreAllDatabasesOK() == false)
                {
                    _logger.LogError("Cannot start operational services : databases are not properly set !");
                    // Environment.Exit ends the process from inside host start-up, so no other
                    // hosted service or web endpoint keeps running against broken databases.
                    Environment.Exit(60);
                }

                _operationalSchedulerService.Start();
            }
            else
            {
                // With no client identifier the scheduler is never started, yet the method still
                // returns normally and the host keeps serving the web API.
                _logger.LogError("Cannot start operational services using an empty or null client identifier !");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Triggered when the application host is performing a graceful shutdown.
        /// </summary>
        /// <param name="cancellationToken">Indicates that the shutdown process should no longer be graceful.</param>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Operational services are not stopped here; the scheduler's Stop method is not called
            // from this class.
            return Task.CompletedTask;
        }
    }
}
