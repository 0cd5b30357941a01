/*
 * Reads and changes NetworkInterface records in the operational repository. Each write goes
 * straight to the repository and is then followed by a hook call. Inserts, data updates and
 * deletions call HandleNetworkInterfaceDataChanges, while status updates call
 * HandleNetworkInterfaceStatusChanges, so the caller picks the hook by choosing the method.
 */
using System.Linq.Expressions;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices
{
    public class NetworkInterfaceBL : IWmWorkerBL
    {
        private readonly ILogger<NetworkInterfaceBL> _logger;
        private readonly IStringLocalizer<NetworkInterfaceBL> _localize;
        private readonly IOperationalRepository _repository;
        private readonly IInterServiceSignalClient _interServiceSignalClient;

        public NetworkInterfaceBL(ILogger<NetworkInterfaceBL> logger, IStringLocalizer<NetworkInterfaceBL> localize, IOperationalRepository repository,
            IInterServiceSignalClient interServiceSignalClient)
        {
            _logger = logger;
            _localize = localize;
            _repository = repository;
            _interServiceSignalClient = interServiceSignalClient;
        }

        internal IEnumerable<NetworkInterface> GetAllNetworkInterfaces()
        {
            return _repository.GetAll<NetworkInterface>();
        }

        internal IEnumerable<NetworkInterface> GetFilteredNetworkInterfaces(Expression<Func<NetworkInterface, bool>> filterExpression)
        {
            return _repository.Where(filterExpression);
        }

        /// <summary>
        /// The hook runs only after InsertRange returns, so an exception from the repository skips
        /// it; the same order holds for every write method below.
        /// </summary>
        internal void AddMultipleNetworkInterfaces(IEnumerable<NetworkInterface> networks)
        {
            _repository.InsertRange(networks);
            HandleNetworkInterfaceDataChanges();
        }

        internal void UpdateMultipleNetworkInterfaces(List<NetworkInterface> networks)
        {
            _repository.UpdateRange(networks);
            HandleNetworkInterfaceDataChanges();
        }

        /// <summary>
        /// Writes exactly as UpdateMultipleNetworkInterfaces does; the only difference is that it
        /// calls the status hook instead of the data hook.
        /// </summary>
        internal void UpdateMultipleNetworkInterfaceStatuses(List<NetworkInterface> networkInterfaces)
        {
            _repository.UpdateRange(networkInterfaces);
            HandleNetworkInterfaceStatusChanges();
        }

        internal void DeleteMultipleNetworkInterfaces(List<NetworkInterface> networkInterfaces)
        {
            _repository.DeleteRange(networkInterfaces);
            HandleNetworkInterfaceDataChanges();
        }

        /// <summary>
        /// Deletes every interface that matches the filter in one repository call. The data-change
        /// hook runs afterwards no matter how many records matched, including none.
        /// </summary>
        internal void RemoveFilteredNetworkInterfaces(Expression<Func<NetworkInterface, bool>> filterExpression)
        {
            _repository.DeleteWhere(filterExpression);
            HandleNetworkInterfaceDataChanges();
        }

        internal void HandleNetworkInterfaceDataChanges()
        {
        }

        internal void HandleNetworkInterfaceStatusChanges()
        {
        }
    }
}
