/*
 * Fetches the current mesh links of one product over SNMP and returns them as a list. Initialize
 * must run first: it resolves the logger and CollectService from the scope and caches the
 * operational setting. GetCurrentMeshLinks passes that setting, with the request's firmware
 * extension, to build the SNMP engine, and picks a handler by the request's product range.
 */
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.OperationalServices;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Server.Services.Jobs.Fetching
{ 
    public class CurrentMeshLinkFetchingJob
    {
        /// <summary>
        /// Passed through to the handler so it can log while querying; stays null until Initialize
        /// runs.
        /// </summary>
        private ILogger? _logger;
        private CollectService? _collectService;
        /// <summary>
        /// Read once in Initialize; later changes to the operational setting are not picked up by
        /// this instance.
        /// </summary>
        private OperationalSetting? _currentOperationalSetting;

        public string Name
        {
            get
            {
                return "Current Function Mesh Links Fetching Job";
            }
        }

        /// <summary>
        /// Zero by default; the value is only stored on this type.
        /// </summary>
        public TimeSpan Interval { get; set; } = TimeSpan.FromSeconds(0);

        public bool IsActive { get; set; }

        public bool IsPeriodic { get; set; }

        public TimeSpan StartDelay
        {
            get
            {
                return TimeSpan.FromSeconds(0);
            }
        }

        public void Initialize(IServiceScope scopeSrvce)
        {
            //Run-time services
            _logger = scopeSrvce.ServiceProvider.GetService<ILogger<RemoteDiscoveryJob>>();
            // Must be resolved before the next step, which reads the operational setting from it.
            _collectService = scopeSrvce.ServiceProvider.GetService<CollectService>();
            //Current Operational setting
            _currentOperationalSetting = _collectService.GetOperationalSetting();
        }

        public void DoWork(System.Threading.CancellationTokenSource canceltokensource, RunningFetchingJob context)
        {
        }

        /// <summary>
        /// Wraps the blocking SNMP work in Task.Run so the awaiting caller's thread is not held
        /// during the query.
        /// </summary>
        public async Task<List<SnmpMeshLinkData>> GetCurrentMeshLinks(SnmpFunctionCurrentLinkFetchingRequest snmpFunctionCurrentLinkFetchingRequest)
        {
            List<SnmpMeshLinkData> snmpMeshLinkDatas = await Task.Run(() =>
            {
                List<SnmpMeshLinkData> snmpMeshLinkDatas = new List<SnmpMeshLinkData>();
                // Engine settings come from the cached operational setting combined with the
                // product's firmware extension.
                SnmpEngine snmpEngine = SnmpRequestFactory.BuildSnmpEngine(_currentOperationalSetting, snmpFunctionCurrentLinkFetchingRequest.ProductFirmwareExtension);
                // If no handler exists for the product range, the empty list created above is
                // returned, never null.
                SnmpRequestHandler snmpRequestHandler = SnmpRequestFactory.CreateSnmpRequestHandler(snmpFunctionCurrentLinkFetchingRequest.ProductRange);
                if (snmpRequestHandler != null)
                {
                    snmpMeshLinkDatas = snmpRequestHandler.GetFunctionCurrentMeshLinks(_logger, snmpEngine, snmpFunctionCurrentLinkFetchingRequest);
                }
                return snmpMeshLinkDatas;
            });
            return snmpMeshLinkDatas;
        }
    }
}
