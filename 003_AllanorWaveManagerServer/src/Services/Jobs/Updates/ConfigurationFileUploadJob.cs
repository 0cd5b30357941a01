/*
 * Reads and writes a product's configuration file over SNMP. Initialize must run first: it
 * resolves the logger and CollectService from the scope and captures the operational setting once,
 * which both SNMP operations use to build their engine. GetCurrentConfigurationFile downloads the
 * current file. UploadConfigurationFile checks the product's state, uploads, and returns a
 * response object carrying either the handler's result or the refusal reason. Nothing here sets an
 * update status; failures are reported only through the returned value.
 */
using System.Threading.Tasks;
using Allanor.WaveManager.Server.Jobs.Tools;
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Update;
using Allanor.WaveManager.Server.Services.OperationalServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.Jobs.Updates
{
    public class ConfigurationFileUploadJob
    {
        private ILogger _logger;
        private CollectService _collectService;
        /// <summary>
        /// Snapshot taken in Initialize. Later changes to the operational setting are not seen
        /// until Initialize runs again.
        /// </summary>
        private OperationalSetting _currentOperationalSetting;

        public string Name => "Configuration File Job";

        public void Initialize(IServiceScope scopeSrvce)
        {
            _logger = scopeSrvce.ServiceProvider.GetService<ILogger<ConfigurationFileUploadJob>>();
            _collectService = scopeSrvce.ServiceProvider.GetService<CollectService>();
            _currentOperationalSetting = _collectService.GetOperationalSetting();
        }

        /// <summary>
        /// Same order of checks as the channel job: supported, no IP conflict, SNMP reachable. The
        /// first failing reason is returned through errorMessage instead of changing any state. On
        /// success errorMessage is an empty string.
        /// </summary>
        public bool CheckUpdatePossibility(UpdateRequest updateRequest, out string errorMessage)
        {
            if (!updateRequest.ProductIsSupported)
            {
                errorMessage = updateRequest.ProductDescription + " is not supported";
                return false;
            }

            if (updateRequest.ProductHasIPConflict)
            {
                errorMessage = updateRequest.ProductDescription + " has an ip address conflict";
                return false;
            }

            if (!updateRequest.ProductIsSnmpReachable)
            {
                errorMessage = updateRequest.ProductDescription + " is unreachable via SNMP";
                return false;
            }

            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Runs the SNMP download on a thread-pool thread, without checking product state first.
        /// The result is null when the factory returns no handler for the product range, so callers
        /// must handle null.
        /// </summary>
        public async Task<SnmpProductConfigurationFileDownloadResponse> GetCurrentConfigurationFile(SnmpRequest snmpRequest)
        {
            var downResponse = await Task.Run(() =>
                {
                    SnmpProductConfigurationFileDownloadResponse snmpProductConfigurationFileDownloadResponse = null;
                    var snmpEngine = SnmpRequestFactory.BuildSnmpEngine(_currentOperationalSetting, snmpRequest.ProductFirmwareExtension);
                    var snmpRequestHandler = SnmpRequestFactory.CreateSnmpRequestHandler(snmpRequest.ProductRange);

                    if (snmpRequestHandler != null)
                    {
                        snmpProductConfigurationFileDownloadResponse = snmpRequestHandler.DownloadConfigurationFile(_logger, snmpEngine, snmpRequest);
                    }

                    return snmpProductConfigurationFileDownloadResponse;
                });
            return downResponse;
        }

        public async Task<SnmpProductConfigurationFileUploadResponse> UploadConfigurationFile(UpdateConfigurationFileUploadRequest updateConfigurationFileUploadRequest)
        {
            var upResponse = await Task.Run(() =>
                {
                    // The upload request is passed as an UpdateRequest to the shared checks.
                    if (CheckUpdatePossibility(updateConfigurationFileUploadRequest, out string errorMessage))
                    {
                        SnmpProductConfigurationFileUploadResponse snmpProductConfigurationFileUploadResponse = null;

                        // Copies the product id, MAC and IP addresses, range, reference
                        // configuration id, and the file data and size into the SNMP-level
                        // request.
                        var snmpProductConfigurationFileUploadRequest = new SnmpProductConfigurationFileUploadRequest()
                        {
                            ProductId = updateConfigurationFileUploadRequest.ProductId,
                            ProductMACAddress = updateConfigurationFileUploadRequest.ProductMACAddress,
                            ProductIPAddress = updateConfigurationFileUploadRequest.ProductIPAddress,
                            ProductRange = updateConfigurationFileUploadRequest.ProductRange,
                            ReferenceConfigurationId = updateConfigurationFileUploadRequest.ReferenceConfigurationId,
                            ConfigurationFileData = updateConfigurationFileUploadRequest.ConfigurationFileData,
                            ConfigurationFileSize = updateConfigurationFileUploadRequest.ConfigurationFileSize,
                        };
                        var snmpEngine = SnmpRequestFactory.BuildSnmpEngine(_currentOperationalSetting, updateConfigurationFileUploadRequest.ProductFirmwareExtension);
                        var snmpRequestHandler = SnmpRequestFactory.CreateSnmpRequestHandler(updateConfigurationFileUploadRequest.ProductRange);

                        // If no handler exists for the product range, the method returns a
                        // not-uploaded response with its own message instead of null.
                        if (snmpRequestHandler != null)
                        {
                            snmpProductConfigurationFileUploadResponse = snmpRequestHandler.UploadConfigurationFile(_logger, snmpEngine, snmpProductConfigurationFileUploadRequest);
                        }
                        else
                        {
                            snmpProductConfigurationFileUploadResponse = new SnmpProductConfigurationFileUploadResponse()
                            {
                                ProductId = updateConfigurationFileUploadRequest.ProductId,
                                ReferenceConfigurationId = updateConfigurationFileUploadRequest.ReferenceConfigurationId,
                                IsUploaded = false,
                                ErrorMessge = "No Snmp handler for this product range."
                            };
                        }

                        return snmpProductConfigurationFileUploadResponse;
                    }
                    else
                    {
                        // Refused by the checks: the response carries the product id and reference
                        // configuration id, IsUploaded false, and the reason from the check.
                        return new SnmpProductConfigurationFileUploadResponse()
                        {
                            ProductId = updateConfigurationFileUploadRequest.ProductId,
                            ReferenceConfigurationId = updateConfigurationFileUploadRequest.ReferenceConfigurationId,
                            IsUploaded = false,
                            ErrorMessge = errorMessage
                        };
                    }
                });

            return upResponse;
        }
    }
}
