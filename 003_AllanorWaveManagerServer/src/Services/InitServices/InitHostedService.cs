/*
 * Runs startup as a hosted service: StartAsync calls the scheduler's Start synchronously, so all
 * operational services are initialized and started before it returns. StopAsync completes at once
 * without further work.
 */
namespace Allanor.WaveManager.Server.Services.InitServices
{
	public class InitHostedService
		: IHostedService
	{
		private readonly ILogger<InitHostedService> _logger;
		private readonly IInitSchedulerService _initSchedulerService;

		public InitHostedService(ILogger<InitHostedService> logger, IInitSchedulerService initSchedulerService)
		{
			_logger = logger;
			_initSchedulerService = initSchedulerService;
		}

		public Task StartAsync(CancellationToken cancellationToken)
		{
			_initSchedulerService.Start();
			return Task.CompletedTask;
		}

		public Task StopAsync(CancellationToken cancellationToken)
		{
			return Task.CompletedTask;
		}
	}
}
