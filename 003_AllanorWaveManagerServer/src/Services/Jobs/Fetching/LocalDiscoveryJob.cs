/*
 * Periodically discovers products on the local network over UDAP and passes the results to
 * CollectService. Initialize must run before DoWork: it caches the operational setting and the
 * list of interfaces enabled for discovery, and takes IsActive and Interval from the product
 * discovery settings. DoWork runs in two sequential phases. It first sends a discovery request on
 * each enabled interface and merges the items by ID, then asks each discovered item for its IP
 * configuration by MAC address. Listening ports taken along the way are released before the merged
 * result is handed over. A static busy flag shared across instances stops a new run from
 * overlapping one still in progress.
 */
using Allanor.WaveManager.Server.Jobs.Tools;
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.EventServices;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Common;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Udap;
using Allanor.WaveManager.Server.Services.OperationalServices;
using Allanor.WaveManager.Shared.Models;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;


namespace Allanor.WaveManager.Server.Services.Jobs.Fetching
{
    public class LocalDiscoveryJob : IFetchingJob
    {
        private ILogger _logger;
        private CollectService _collectService;
        private OperationalSetting _currentOperationalSetting;

        // Cette liste represente les interfaces souhaitées pour effectuer la découverte UDAP telles que configurées sur l'application
        private List<InterfaceData> _enabledInterfaceDatas;
        /// <summary>
        /// Static and volatile, so every instance of this job in the process sees the same busy
        /// state.
        /// </summary>
        private static volatile bool IsBusy = false;

        public string Name => "Local Discovery Job";

        public TimeSpan Interval { get; set; }

        public bool IsActive { get; set; } = true;
        public bool IsPeriodic { get; set; } = true;

        public TimeSpan StartDelay => TimeSpan.FromSeconds(5);

        public void Initialize(IServiceScope scopeSrvce)
        {
            _logger = scopeSrvce.ServiceProvider.GetService<ILogger<LocalDiscoveryJob>>();
            _collectService = scopeSrvce.ServiceProvider.GetService<CollectService>();
            _currentOperationalSetting = _collectService.GetOperationalSetting();
            _enabledInterfaceDatas = _collectService.GetEnabledInterfaceDatas();
            IsActive = _currentOperationalSetting.IsDiscoveringProductsEnabled;
            // DiscoveringProductsInterval_S is in seconds.
            Interval = TimeSpan.FromSeconds(_currentOperationalSetting.DiscoveringProductsInterval_S);
        }
        public void DoWork(CancellationTokenSource jobCancellationTokenSource, RunningFetchingJob context)
        {
            CancellationToken jobCancellationToken = jobCancellationTokenSource.Token;
            // Ceci permet d'éviter que le job soit démarré alors que le precedent n'est pas terminé
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // Keyed by item ID. A product seen on several interfaces keeps only the item from
                // the last interface that reported it.
                Dictionary<string, UdapLocalDiscoveryItem> localDiscoveredItemId2LocalDiscoveredItems = new Dictionary<string, UdapLocalDiscoveryItem>();

                // Every port taken with GetFreePort is recorded here so all of them can be
                // released once both phases are done.
                var assignedPorts = new List<int>();
                foreach (var enabledInterfaceData in _enabledInterfaceDatas)
                {
                    // Each interface gets its own listening port and is queried in turn, so one
                    // run takes roughly the discovery timeout multiplied by the number of
                    // interfaces.
                    var request = new UdapLocalDiscoveryRequest
                    {
                        InterfaceIPAddress = enabledInterfaceData.IPAddress,
                        InterfaceName = enabledInterfaceData.Name,
                        Timeout = _currentOperationalSetting.DiscoveringProductsTimeOut_Ms,
                        ListeningPort = NetworkTools.GetFreePort(11000)
                    };
                    assignedPorts.Add(request.ListeningPort);

                    // Only answers received before the timeout are merged; an interface that gets
                    // no answer adds nothing.
                    UdapLocalDiscoveryResponse response = UdapRequestHandler.GetDiscoveredProducts(_logger, request);
                    if (response.IsResponseReceived)
                    {
                        response.UdapLocalDiscoveryItems.ForEach((udapLocalDiscoveryItem) =>
                         {
                             localDiscoveredItemId2LocalDiscoveredItems[udapLocalDiscoveryItem.Id] = udapLocalDiscoveryItem;
                         });
                    }
                }

                // Second phase: each item is asked for its IP settings by MAC address, through the
                // interface it was discovered on.
                foreach (var localDiscoveredItem in localDiscoveredItemId2LocalDiscoveredItems.Values)
                {
                    var ipRequest = new UdapIPAddressFetchingRequest
                    {
                        MACAddress = localDiscoveredItem.MACAddress,
                        InterfaceIPAddress = localDiscoveredItem.InterfaceIPAddress,
                        InterfaceName = localDiscoveredItem.InterfaceName,
                        Timeout = _currentOperationalSetting.DiscoveringProductsTimeOut_Ms,
                        ListeningPort = NetworkTools.GetFreePort(11000)
                    };
                    assignedPorts.Add(ipRequest.ListeningPort);

                    var ipResponse = UdapRequestHandler.GetIPAddress(_logger, ipRequest);

                    // When the IP request gets no answer, the item keeps whatever IP fields it
                    // already had.
                    if (ipResponse.IsResponseReceived)
                    {
                        localDiscoveredItem.IPAddress = ipResponse.IPAddress;
                        localDiscoveredItem.IPGateway = ipResponse.IPGateway;
                        localDiscoveredItem.IPMask = ipResponse.IPMask;
                        localDiscoveredItem.IsDhcpEnabled = ipResponse.IsDhcpEnabled;
                    }
                }

                // Ports are released only after both phases, so no port is reused by a later
                // request within the same run.
                foreach (var assignedPort in assignedPorts)
                {
                    NetworkTools.UnassignPort(assignedPort);
                }

                // A cancelled job still releases its ports but does not hand over its results.
                if (!jobCancellationToken.IsCancellationRequested)
                {
                    _collectService.HandleLocalDiscoveryResponse(localDiscoveredItemId2LocalDiscoveredItems);
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"Error during discovering local products, error: {e.Message}");

            }
            finally
            {
                IsBusy = false;
            }
        }
        public void Stop()
        {
        }

    }
}
