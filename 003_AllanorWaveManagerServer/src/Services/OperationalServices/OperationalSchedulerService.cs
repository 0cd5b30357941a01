/*
 * Discovers every concrete IOperationalService class in this assembly, resolves each one from the
 * container and runs them in InitializationOrder. Discovery and sorting happen once, in the
 * constructor. Start then initializes and starts each service in turn, and Stop stops them in the
 * same ascending order.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Reflection;

namespace Allanor.WaveManager.Server.Services.OperationalServices;

public class OperationalSchedulerService
{
    #region Fields

    private readonly ILogger<OperationalSchedulerService> _logger;
    private readonly IServiceProvider _rootServiceProvider;
    private List<IOperationalService> _operationalServices = new List<IOperationalService>();


    #endregion

    #region Constructors

    public OperationalSchedulerService(ILogger<OperationalSchedulerService> logger,
                                        IServiceProvider serviceProvider)
    {
        _logger = logger;
        _rootServiceProvider = serviceProvider;
        loadOperationalServices();
    }


    /// <summary>
    /// Each discovered type must be registered in the container under its own type, because
    /// GetRequiredService throws for an unregistered type and construction then fails.
    /// </summary>
    private void loadOperationalServices()
    {
        // get all types which implement IOperationalService
        var operationalServiceTypes = Assembly.GetExecutingAssembly().GetTypes()
            .Where(tpe => typeof(IOperationalService).IsAssignableFrom(tpe)
            && !tpe.IsAbstract && tpe.IsClass);

        // load all operational services from the service container
        foreach (var tpe in operationalServiceTypes)
        {
            var operationalService =  _rootServiceProvider.GetRequiredService(tpe);
            if (operationalService != null)
            {
                _operationalServices.Add((IOperationalService)operationalService);
            }
        }

        // sort all operational services using its initialization order
        _operationalServices.Sort((operationalService1, operationalService2) =>
        {
            // Ascending order, e.g. 1 before 5; List.Sort is not stable, so services with equal
            // values run in no guaranteed order.
            return operationalService1.InitializationOrder.CompareTo(operationalService2.InitializationOrder);
        });
    }

    #endregion

    #region public members

    /// <summary>
    /// Stops services in the same ascending order used to start them, not in reverse.
    /// </summary>
    public void Stop()
    {
        _logger.LogDebug("Stop Operational Schudeler Service");
        foreach (IOperationalService itf in _operationalServices)
        {
            itf.Stop();
        }
    }
    /// <summary>
    /// Each service is initialized and started before the next one begins, so a lower-order service
    /// is fully running when a later one initializes.
    /// </summary>
    public void Start()
    {
        _logger.LogDebug("Start Operational Schudeler Service");
        foreach (IOperationalService itf in _operationalServices)
        {
            itf.Initialize();
            itf.Start();
        }
    }
    #endregion
}
