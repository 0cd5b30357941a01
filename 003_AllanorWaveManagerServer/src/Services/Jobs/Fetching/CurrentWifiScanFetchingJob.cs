/*
 * Starts an on-demand Wi-Fi scan on one product over SNMP, waits for the product to report
 * results, and returns them. Initialize must run before GetWifiScanData: it resolves the logger
 * and CollectService from the scope and caches the operational setting that the SNMP engine is
 * built from. DoWork and Stop are empty, so the scan runs only through a direct call to
 * GetWifiScanData, not through the job cycle.
 */
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.EventServices;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Udap;
using Allanor.WaveManager.Server.Services.OperationalServices;
using Allanor.WaveManager.Shared;
using Allanor.WaveManager.Shared.Models;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.Jobs.Fetching
{
    public class CurrentWifiScanFetchingJob : IFetchingJob
    {
        private ILogger _logger;
        private CollectService _collectService;
        private OperationalSetting _currentOperationalSetting;

        /// <summary>
        /// Limit on the result polling loop below: it checks availability SCAN_TIMEOUT + 1 = 11
        /// times.
        /// </summary>
        private const int SCAN_TIMEOUT = 10;

        public string Name => "Current Wifi Scan Fetching Job";
        public TimeSpan Interval { get; set; } = TimeSpan.FromSeconds(0); // Il n'est pas periodique du coup cet intervalle n'est pas utilisé, on le met à zero
        public bool IsActive { get; set; }
        public bool IsPeriodic { get; set; }

        public TimeSpan StartDelay => TimeSpan.FromSeconds(0);

        public void Initialize(IServiceScope scopeSrvce)
        {
            _logger = scopeSrvce.ServiceProvider.GetService<ILogger<RemoteDiscoveryJob>>();
            _collectService = scopeSrvce.ServiceProvider.GetService<CollectService>();
            _currentOperationalSetting = _collectService.GetOperationalSetting();
        }

        public void DoWork(CancellationTokenSource canceltokensource, RunningFetchingJob context)
        {
        }

        public void Stop()
        {
        }
        /// <summary>
        /// Runs the blocking SNMP calls and sleeps on a pool thread through Task.Run. It returns an
        /// empty list when the product range has no handler, when the scan does not start, or when
        /// results never become available.
        /// </summary>
        public async Task<List<SnmpWifiScanData>> GetWifiScanData(SnmpRequest snmpRequest)
        {
            var snmpWifiScanDatas = await Task.Run(() =>
            {
                var result = new List<SnmpWifiScanData>();

                SnmpEngine snmpEngine = SnmpRequestFactory.BuildSnmpEngine(_currentOperationalSetting,snmpRequest.ProductFirmwareExtension);
                var snmprequestHandler = SnmpRequestFactory.CreateSnmpRequestHandler(snmpRequest.ProductRange);
                if (snmprequestHandler != null)
                {

                    var isScanStarted = snmprequestHandler.StartWifiScan(_logger, snmpEngine, snmpRequest);
                    if (isScanStarted)
                    {
                        var isScanFinished = false;
                        // Polls until the product reports the scan as finished, or until the
                        // checks run out.
                        for (int i = 0; i <= SCAN_TIMEOUT; i++)
                        {
                            isScanFinished = snmprequestHandler.IstWifiScanAvailable(_logger, snmpEngine, snmpRequest);
                            if (isScanFinished)
                            {
                                break;
                            }


                            // The sleep also follows the last failed check, so a scan that never
                            // finishes costs 11 × 2 s = 22 s before giving up.
                            Thread.Sleep(2000);
                        }
                        // Results are read only once the product reports them as available.
                        // Otherwise the empty list created above is returned.
                        if (isScanFinished)
                        {
                            result = snmprequestHandler.GetWifiScanData(_logger, snmpEngine, snmpRequest);
                        }
                    }
                }
                return result;


            });
            return snmpWifiScanDatas;
        }

    }
}
