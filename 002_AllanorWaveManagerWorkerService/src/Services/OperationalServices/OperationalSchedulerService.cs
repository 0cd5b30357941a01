using Allanor.WaveManager.WorkerService.Services.OperationalServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Reflection;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices
{
    /// <summary>
    /// Manages all operational services
    /// </summary>
    public class OperationalSchedulerService : IOperationalSchedulerService
    {
        /// <summary>
        /// Private logger
        /// </summary>
        private readonly ILogger<OperationalSchedulerService> _logger;

        /// <summary>
        /// The root service provider
        /// </summary>
        private readonly IServiceProvider _rootServiceProvider;

        /// <summary>
        /// The list of instantiated operational services
        /// </summary>
        private List<IOperationalService> _operationalServices = new List<IOperationalService>();

        /// <summary>
        /// Initialize a new instance of <see cref="OperationalSchedulerService"/>
        /// </summary>
        /// <param name="logger">Local logger</param>
        /// <param name="serviceProvider">The root service provider</param>
        public OperationalSchedulerService(ILogger<OperationalSchedulerService> logger, IServiceProvider serviceProvider)
        {
            _logger = logger;
            _rootServiceProvider = serviceProvider;
            // Loading happens in the constructor, so every operational service singleton is
            // resolved as soon as the scheduler itself is first resolved.
            LoadOperationalServices();
        }

        /// <summary>
        /// Loads and validate operational services included inside the Worker Service
        /// </summary>
        private void LoadOperationalServices()
        {
            Type operationalInterfaceType = typeof(IOperationalService);
            // Only interfaces deriving from IOperationalService are picked up, not their classes,
            // so each one must have a registration or GetRequiredService throws and the scheduler
            // cannot be built.
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes().Where(type => type.IsInterface && !type.Equals(operationalInterfaceType) && operationalInterfaceType.IsAssignableFrom(type)))
            {
                // GetRequiredService throws rather than returning null, so the null check below
                // never filters anything out.
                object? instance = _rootServiceProvider.GetRequiredService(type);
                if (instance != null)
                {
                    _operationalServices.Add((IOperationalService)instance);
                }
            }
            // Order services regarding InitializationOrder property
            _operationalServices.Sort((IOperationalService operationalService1, IOperationalService operationalService2) => operationalService1.InitializationOrder.CompareTo(operationalService2.InitializationOrder));
        }

        /// <summary>
        /// Stop the scheduler and all operational services
        /// </summary>
        public void Stop()
        {
            _logger.LogDebug("Stop Operational Schudeler Service");
            foreach (IOperationalService operationalService in _operationalServices)
            {
                // Services are stopped in the same ascending order used for start-up, not in
                // reverse.
                operationalService.Stop();
            }
        }

        /// <summary>
        /// Start the scheduler and all operational services
        /// </summary>
        public void Start()
        {
            _logger.LogDebug("Initialize operational services");
            // Every service is initialized before any is started, so a service may rely in Start
            // on another service having run Initialize, whatever their relative order.
            foreach (IOperationalService operationalService in _operationalServices)
            {
                operationalService.Initialize();
            }
            _logger.LogDebug("Start operational services");
            foreach (IOperationalService operationalService in _operationalServices)
            {
                operationalService.Start();
            }
        }
    }
}
