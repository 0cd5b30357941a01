/*
 * Finds every interface in the running assembly that derives from IOperationalServiceInterface,
 * resolves each from the root provider during construction, and sorts them by ascending
 * InitializationOrder. Start initializes the signal mapper first. It then calls Initialize on
 * every operational service before calling Start on any of them, and finally prepares organization
 * resources through a scoped UserBL. Stop calls Stop on the same sorted list. Discovery runs in
 * the constructor and uses GetRequiredService, so any matching interface that is not registered
 * makes construction throw.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces;
using Allanor.WaveManager.Server.Services.SignalMapperServices;

namespace Allanor.WaveManager.Server.Services.InitServices
{
	public class InitSchedulerService
		: IInitSchedulerService
	{
		private readonly ILogger<InitSchedulerService> _logger;
		private readonly IServiceProvider _rootServiceProvider;
		private readonly ISignalMapperService _signalMapperService;
		private List<IOperationalServiceInterface> _operationalServiceInterfaces = [];

		public InitSchedulerService(ILogger<InitSchedulerService> logger, IServiceProvider serviceProvider, ISignalMapperService signalMapperService)
		{
			_logger = logger;
			_rootServiceProvider = serviceProvider;
			_signalMapperService = signalMapperService;

			LoadOperationalServiceInterfaces();
		}

		/// <summary>
		/// Fills the list once. List.Sort is not stable, so services that share an
		/// InitializationOrder value have no fixed order relative to each other. With the values
		/// shown, the action interface at 4 sorts before the alarm interface at 6.
		/// </summary>
		private void LoadOperationalServiceInterfaces()
		{
			Type operationalInterfaceType = typeof(IOperationalServiceInterface);
			// Only interface types are matched, not their implementing classes, and the base
			// interface itself is excluded, so each service is resolved through its own specific
			// interface.
			IEnumerable<Type> genericViewType = System.Reflection.Assembly.GetExecutingAssembly()
				.GetTypes()
				.Where(type => type.IsInterface && !type.Equals(operationalInterfaceType) && operationalInterfaceType.IsAssignableFrom(type));

			foreach (Type item in genericViewType)
			{
				object? operationalInterfaceRoot = _rootServiceProvider.GetRequiredService(item);
				if (operationalInterfaceRoot != null)
				{
					_operationalServiceInterfaces.Add((IOperationalServiceInterface)operationalInterfaceRoot);
				}
			}

			// sort
			_operationalServiceInterfaces.Sort((operationalService1, operationalService2) => operationalService1.InitializationOrder.CompareTo(operationalService2.InitializationOrder));
		}

		public void Stop()
		{
			_logger.LogDebug($"Stop Operational Schudeler Service");

			foreach (IOperationalServiceInterface operationalServiceInterface in _operationalServiceInterfaces)
			{
				operationalServiceInterface.Stop();
			}
		}

		public void Start()
		{
			// Signal Mapper
			_signalMapperService.Initialize();

			_logger.LogDebug($"Initialize operational services");
			// Every Initialize finishes before any Start runs, so a service's Start can depend on
			// another service having already been initialized.
			foreach (IOperationalServiceInterface operationalServiceInterface in _operationalServiceInterfaces)
			{
				operationalServiceInterface.Initialize();
			}

			_logger.LogDebug($"Start operational services");
			foreach (IOperationalServiceInterface operationalServiceInterface in _operationalServiceInterfaces)
			{
				operationalServiceInterface.Start();
			}

			// launch worker services
			PrepareWorkerServices();
		}

		/// <summary>
		/// Resolves UserBL inside a short-lived scope. The scope, along with the disposable
		/// services it created, is disposed as soon as PrepareOrganizationRessources returns.
		/// </summary>
		public void PrepareWorkerServices()
		{
			using (IServiceScope serviceScope = _rootServiceProvider.CreateScope())
			{
				UserBL userBL = serviceScope.ServiceProvider.GetRequiredService<UserBL>();
				if (userBL != null)
				{
					userBL.PrepareOrganizationRessources();
				}
			}
		}
	}
}
