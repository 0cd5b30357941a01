/*
 * Gathers discovered products for a request by running a local search, a remote SNMP range scan,
 * or both, then merging them into one list without duplicates. Initialize must be called first,
 * because it resolves the SettingBL that both searches read their discovery settings from.
 * GetDiscoveredProductsAsync collects the search results, drops entries lacking an Id or serial
 * number, removes duplicates and stamps the caller's file transfer port on each product. Local
 * results are also pinged and flagged when several share an IP address. All three search methods
 * log errors and return an empty list instead of throwing.
 */
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts.Local;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts.Remote;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Tools;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Local;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.DiscoveryServices.Remote;
using Lextm.SharpSnmpLib;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using Data = Allanor.WaveManager.Data;
using Models = Allanor.WaveManager.Data.Models;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.DiscoveryServices
{
    public class DiscoveryService : IDiscoveryService, IOperationalService, IInterServiceSignalListener
    {
        /// <summary>
        /// Root provider, used here only to resolve SettingBL during Initialize.
        /// </summary>
        private readonly IServiceProvider _rootServiceProvider;
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        private readonly ILogger<DiscoveryService> _logger;
        /// <summary>
        /// Null until Initialize runs. Both searches read it, so calling them earlier throws, and
        /// their catch blocks turn that into an empty list.
        /// </summary>
        private SettingBL _settingBL;

        public DiscoveryService(IServiceProvider serviceProvider, ILogger<DiscoveryService> logger, IInterServiceSignalClient interServiceSignalClient)
        {
            _rootServiceProvider = serviceProvider;
            _logger = logger;
            _interServiceSignalClient = interServiceSignalClient;
        }

        public int InitializationOrder => 9;

        public string Name => "DiscoveryService";

        public void Initialize()
        {
            _logger.LogDebug("Initialize DiscoveryService");
            _settingBL = _rootServiceProvider.GetRequiredService<SettingBL>();
            RegisterInterServiceSignalHandlers();
        }

        public void Start()
        {
            _logger.LogDebug("Initialize DiscoveryService");
        }

        public void Stop()
        {
            _logger.LogDebug("Initialize DiscoveryService");
        }

        public List<string> GetDiscoveredSerialNumbers()
        {
            _logger.LogDebug("GetDiscoveredSerialNumbers");
            return [];
        }



        /// <summary>
        /// fileTransferPort plays no part in the search; it is only copied onto every returned
        /// product.
        /// </summary>
        public async Task<List<Data.Operational.DiscoveredProducts.DiscoveredProduct>> GetDiscoveredProductsAsync(Communication.Data.InterServiceRequests.GetDiscoveredProductsInterServiceRequest request, int fileTransferPort)
        {
            try
            {
                List<Task<List<Data.Operational.DiscoveredProducts.DiscoveredProduct>>> tasks = [];

                // LocalAndRemote passes both mode checks, so both searches add their results.
                if (request.DiscoveryMode == Shared.Enums.EDiscoveryMode.Local || request.DiscoveryMode == Shared.Enums.EDiscoveryMode.LocalAndRemote)
                {
                    tasks.Add(GetLocalDiscoveredItems());
                }

                if (request.DiscoveryMode == Shared.Enums.EDiscoveryMode.Remote || request.DiscoveryMode == Shared.Enums.EDiscoveryMode.LocalAndRemote)
                {
                    // A remote scan needs both range ends to pass the IPv4 check. If either fails,
                    // the remote part is left out without notice and only local results, or none,
                    // come back.
                    if (IPAddressValidityChecker.IsIPv4AddressValid(request.StartIPAddress) && IPAddressValidityChecker.IsIPv4AddressValid(request.EndIPAddress))
                    {
                        tasks.Add(GetRemoteDiscoveredItems(request.StartIPAddress, request.EndIPAddress));
                    }
                }

                // Blocks until every search task has finished. With no tasks, for example Remote
                // mode with an invalid range, it returns at once and the result is empty.
                Task.WaitAll([.. tasks]);
                var results = new List<DiscoveredProduct>();
                foreach (var task in tasks)
                {
                    results.AddRange(task.Result.Where(discoveredProduct => !string.IsNullOrEmpty(discoveredProduct.Id) && !string.IsNullOrEmpty(discoveredProduct.SerialNumber)));
                }

                // Distinct keeps the first item of each equal group, and the local task is added
                // before the remote one. So when the comparer judges a local and a remote entry
                // equal, the local entry is kept.
                var discoveredProducts = results.Distinct(new DiscoveredProductComparer()).ToList();
                discoveredProducts.ForEach(product =>
                {
                    product.FileTransferPort = fileTransferPort;
                });

                return discoveredProducts;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error during discovering local products, error: {ex.Message}");
                return [];
            }
        }

        /// <summary>
        /// Asks LocalRequestHandler for items using the current discovery setting, wraps and
        /// de-duplicates them, then pings each product's IP in parallel to mark it Ok or
        /// IsUnreachable.
        /// </summary>
        public async Task<List<DiscoveredProduct>> GetLocalDiscoveredItems()
        {
            try
            {
                var discoverySetting = _settingBL.GetCurrentSetting<Models.DiscoverySetting>();
                var localDiscoveredItems = await LocalRequestHandler.GetLocalDiscoveredItems(_logger, discoverySetting);
                var discoveredProducts = localDiscoveredItems.Select(item => new DiscoveredProduct(item)).ToList();
                var distinctDiscoveredProducts = discoveredProducts.Distinct(new DiscoveredProductComparer()).ToList();

                // Select is lazy: the pings start only when WhenAll enumerates pingTasks. They
                // then run concurrently, and each one writes only its own product's Status.
                var pingTasks = distinctDiscoveredProducts.Select(async product =>
                {
                    var status = await PingAsync(product.IPAddress);
                    product.Status = status ? EDiscoveredProductStatus.Ok : EDiscoveredProductStatus.IsUnreachable;
                });


                // Statuses must all be set before the conflict check, because only products
                // already Ok are switched to HasIPConflict.
                await Task.WhenAll(pingTasks);

                // check for IP conflict
                var groupedProductssByIp = distinctDiscoveredProducts
                    .GroupBy(p => p.IPAddress)
                    .Where(g => g.Count() > 1);
                foreach (var group in groupedProductssByIp)
                {
                    foreach (var product in group)
                    {
                        if (product.Status == EDiscoveredProductStatus.Ok)
                        {
                            product.Status = EDiscoveredProductStatus.HasIPConflict;
                        }
                    }
                }
                return distinctDiscoveredProducts;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error during discovering local products, error: {ex.Message}");
                return [];
            }
        }

        /// <summary>
        /// Hands the range scan to RemoteRequestHandler and wraps each item. The method contains no
        /// await, so the returned task has already completed.
        /// </summary>
        public async Task<List<Data.Operational.DiscoveredProducts.DiscoveredProduct>> GetRemoteDiscoveredItems(string startIPAddress, string endIPAddress)
        {
            try
            {
                var discoverySetting = _settingBL.GetCurrentSetting<Models.DiscoverySetting>();
                return RemoteRequestHandler.GetRemoteDiscoveredItems(_logger, discoverySetting, startIPAddress, endIPAddress).Select(item => new DiscoveredProduct(item)).ToList();
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error during discovering remote products, error: {ex.Message}");
                return [];
            }
        }
        /// <summary>
        /// Any reply status other than Success counts as unreachable, and so does any exception,
        /// such as one for an unparsable address.
        /// </summary>
        private async Task<bool> PingAsync(string ipAddress)
        {
            using Ping ping = new();
            try
            {
                var reply = await ping.SendPingAsync(ipAddress);
                return reply.Status == IPStatus.Success;
            }
            catch
            {
                return false;
            }
        }

        public void RegisterInterServiceSignalHandlers()
        {
        }
    }
}
