/*
 * Hooks the operational services into the host lifecycle. On host start it hands control to
 * OperationalSchedulerService, which initializes and starts every service synchronously before
 * StartAsync returns. StopAsync completes immediately without calling the scheduler.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.OperationalServices;

public class OperationalHostedService : IHostedService
{
    #region Fields

    private readonly ILogger<OperationalHostedService> _logger;
    private readonly OperationalSchedulerService _operationalSchedulerService;

    #endregion

    #region Constructors

    public OperationalHostedService(ILogger<OperationalHostedService> logger, OperationalSchedulerService operationalSchedulerService)
    {
        _logger = logger;
        _operationalSchedulerService = operationalSchedulerService;
    }
    #endregion

    #region IHostedService Members
    /// <summary>
    /// Runs synchronously, so host startup waits until every operational service has been
    /// initialized and started.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogDebug("Start Operational Hosted Service");
        _operationalSchedulerService.Start();    
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
    #endregion
}
