/*
 * Pings a batch of products in parallel. Initialize must run first, because it caches the enabled
 * interface list once. GetPingStatus pings only products whose interface IP is in that list and
 * whose own IP is usable; other requests get an immediate error response. Pings run on thread-pool
 * tasks that add to a shared list under a lock, and the method blocks until all of them have
 * finished.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using Allanor.WaveManager.Server.Jobs.Tools;
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Common;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Ping;
using Allanor.WaveManager.Server.Services.OperationalServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.Jobs.Utilities
{
    public class PingJob
    {
        private ILogger _logger;
        private CollectService _collectService;
        /// <summary>
        /// Snapshot taken in Initialize. Interfaces enabled or disabled later are not seen until it
        /// runs again.
        /// </summary>
        private List<InterfaceData> _enabledInterfaceDatas;

        public string Name => "Ping Job";

        public void Initialize(IServiceScope scopeSrvce)
        {
            _logger = scopeSrvce.ServiceProvider.GetService<ILogger<PingJob>>();
            _collectService = scopeSrvce.ServiceProvider.GetService<CollectService>();
            _enabledInterfaceDatas = _collectService.GetEnabledInterfaceDatas();
        }

        public List<PingResponse> GetPingStatus(List<PingRequest> pingRequests)
        {
            // Shared by the caller thread and the ping tasks, so every Add goes through
            // lock(pingReplies). Ping replies appear in completion order, not request order.
            List<PingResponse> pingReplies = new List<PingResponse>();

            var tasks = new List<Task>();
            pingRequests.ForEach(delegate (PingRequest pingRequest)
                {
                    if (_enabledInterfaceDatas.Any(itf => itf.IPAddress == pingRequest.ProductInterfaceIPAddress))
                    {
                        if (!string.IsNullOrEmpty(pingRequest.ProductIPAddress) && pingRequest.ProductIPAddress != "0.0.0.0")
                        {
                            var task = Task.Run(() =>
                                {
                                    // Each task owns its own Ping instance and blocks its pool
                                    // thread while waiting for the reply. The payload is a single
                                    // ASCII byte.
                                    var pingSender = new System.Net.NetworkInformation.Ping();
                                    // Request timeout = 500milliseconds.
                                    PingReply reply = pingSender.Send(pingRequest.ProductIPAddress, 500, System.Text.Encoding.ASCII.GetBytes("A"));
                                    lock (pingReplies)
                                    {
                                        pingReplies.Add(new PingResponse(pingRequest.ProductId, reply));
                                    }
                            });
                            tasks.Add(task);
                        }
                        else
                        {
                            // Ping tasks started for earlier requests may already be adding, so
                            // this branch locks too.
                            lock (pingReplies)
                            {
                                pingReplies.Add(new PingResponse(pingRequest.ProductId, "Cannot ping product using its invalid IP address.", 11002));
                            }
                        }
                    }
                    else
                    {
                        lock (pingReplies)
                        {
                            pingReplies.Add(new PingResponse(pingRequest.ProductId, "Cannot ping product because its discovery interface is disabled.", 11002));
                        }
                    }
                });

            try
            {
                // Blocks until every ping task ends. A task that threw added no reply, so that
                // product is missing from the result.
                Task.WhenAll(tasks).Wait();
            }
            catch (System.AggregateException ex)
            {
                _logger?.LogWarning(ex, "One or more pings threw; their replies are omitted.");
            }

            return pingReplies;
        }
    }
}
