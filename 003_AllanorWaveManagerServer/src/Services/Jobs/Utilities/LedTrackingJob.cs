/*
 * Sends LED tracking commands to a batch of products, one after another, choosing a transport per
 * product. UDAP is used when the product is UDAP reachable, SNMP otherwise when it is SNMP
 * reachable, and an error response is produced when neither flag is true. Initialize must run
 * first to set the logger and capture the operational setting used for the UDAP timeout and the
 * SNMP engine.
 */
using System.Collections.Generic;
using Allanor.WaveManager.Server.Jobs.Tools;
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.Jobs.Tools.LedTracking;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Udap;
using Allanor.WaveManager.Server.Services.OperationalServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.Jobs.Utilities
{
    public class LedTrackingJob
    {
        private ILogger _logger;
        private CollectService _collectService;
        private OperationalSetting _currentOperationalSetting;

        public string Name => "Led Tracking Job";

        public void Initialize(IServiceScope scopeSrvce)
        {
            _logger = scopeSrvce.ServiceProvider.GetService<ILogger<PingJob>>();
            _collectService = scopeSrvce.ServiceProvider.GetService<CollectService>();
            _currentOperationalSetting = _collectService.GetOperationalSetting();
        }

        /// <summary>
        /// Responses are appended in request order. A product reachable only by SNMP whose range
        /// has no handler adds no response, so the list can be shorter than the request list.
        /// </summary>
        public List<LedTrackingUpdateResponse> UpdateLedTrackingStatus(List<LedTrackingUpdateRequest> ledTrackingRequests)
        {
            List<LedTrackingUpdateResponse> ledTrackingResponses = new List<LedTrackingUpdateResponse>();

            ledTrackingRequests.ForEach(delegate (LedTrackingUpdateRequest ledTrackingRequest)
                {
                    // UDAP takes precedence: a product with both flags true is handled only
                    // through UDAP.
                    if(ledTrackingRequest.IsUdapReachable == true)
                    {
                        // A free listening port is taken for the reply and unassigned right after
                        // the call, so each request holds its port only for its own exchange. The
                        // reply timeout reuses the discovery timeout in milliseconds.
                        ledTrackingRequest.ListeningPort = NetworkTools.GetFreePort(11000);
                        ledTrackingRequest.Timeout = _currentOperationalSetting.DiscoveringProductsTimeOut_Ms;
                        ledTrackingResponses.Add(UdapRequestHandler.SetLedTrackingStatus(_logger, ledTrackingRequest));
                        NetworkTools.UnassignPort(ledTrackingRequest.ListeningPort);
                    }
                    else if (ledTrackingRequest.IsSnmpReachable == true)
                    {
                        var snmpEngine = SnmpRequestFactory.BuildSnmpEngine(_currentOperationalSetting, ledTrackingRequest.ProductFirmwareExtension);
                        var snmpRequestHandler = SnmpRequestFactory.CreateSnmpRequestHandler(ledTrackingRequest.ProductRange);

                        if (snmpRequestHandler != null)
                        {
                            ledTrackingResponses.Add(snmpRequestHandler.SetLedTrackingStatus(_logger, snmpEngine, ledTrackingRequest));
                        }
                    }
                    else
                    {
                        // Neither flag is true, so the product is reported as not sent, with an
                        // error naming its id.
                        ledTrackingResponses.Add(new LedTrackingUpdateResponse
                        {
                            ProductId = ledTrackingRequest.ProductId,
                            IsSent = false,
                            ErrorMessge = "The product " + ledTrackingRequest.ProductId + " is not detected."
                        });
                    }

                });
            return ledTrackingResponses;
        }
    }
}
