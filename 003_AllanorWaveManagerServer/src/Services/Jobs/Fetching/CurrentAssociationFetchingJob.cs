/*
 * Fetches the current associations of one product's radio functions over SNMP and returns them as
 * a list. Initialize must run first: it resolves the logger and CollectService from the given
 * scope and caches the operational setting. GetCurrentAssociations later uses that setting,
 * together with the request's firmware extension and product range, to pick the SNMP engine and
 * handler.
 */
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.OperationalServices;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Server.Services.Jobs.Fetching
{ 
    public class CurrentAssociationFetchingJob
    {
        /// <summary>
        /// Resolved from the scope in Initialize and passed through to the handler so it can log
        /// during the query; null until then.
        /// </summary>
        private ILogger? _logger;

        private CollectService? _collectService;
        /// <summary>
        /// Snapshot of the operational setting taken once in Initialize, so later changes to the
        /// setting are not seen by this instance.
        /// </summary>
        private OperationalSetting? _currentOperationalSetting;

        public string Name
        {
            get
            {
                return "Current Function Associations Fetching Job";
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
            // The operational setting read just below comes from this service, so this resolution
            // has to happen before that call.
            _collectService = scopeSrvce.ServiceProvider.GetService<CollectService>();
            //Current Operational setting
            _currentOperationalSetting = _collectService.GetOperationalSetting();
        }

        public void DoWork(System.Threading.CancellationTokenSource canceltokensource, RunningFetchingJob context)
        {
        }

        /// <summary>
        /// Runs the SNMP query on a thread-pool task so the blocking calls do not occupy the
        /// caller's thread.
        /// </summary>
        public async Task<List<SnmpFunctionState>> GetCurrentAssociations(SnmpFunctionCurrentLinkFetchingRequest snmpFunctionCurrentLinkFetchingRequest)
        {
            List<SnmpFunctionState> snmpFunctionStates = await Task.Run(() =>
            {
                List<SnmpFunctionState> snmpFunctionStates = new List<SnmpFunctionState>();
                // The engine is built from the cached operational setting plus the product's
                // firmware extension.
                SnmpEngine snmpEngine = SnmpRequestFactory.BuildSnmpEngine(_currentOperationalSetting, snmpFunctionCurrentLinkFetchingRequest.ProductFirmwareExtension);
                // The handler is chosen by product range; when the factory returns null for a
                // range, the empty list created above is returned rather than null.
                SnmpRequestHandler snmpRequestHandler = SnmpRequestFactory.CreateSnmpRequestHandler(snmpFunctionCurrentLinkFetchingRequest.ProductRange);
                if (snmpRequestHandler != null)
                {
                    snmpFunctionStates = snmpRequestHandler.GetFunctionCurrentAssociations(_logger, snmpEngine, snmpFunctionCurrentLinkFetchingRequest);
                }
                return snmpFunctionStates;
            });
            return snmpFunctionStates;
        }
    }
}
