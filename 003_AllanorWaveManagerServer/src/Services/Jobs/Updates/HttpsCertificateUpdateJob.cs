using Allanor.WaveManager.Server.Jobs.Tools.Mapper;
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Update;
using Allanor.WaveManager.Shared.Enums;
using System.IO;

namespace Allanor.WaveManager.Server.Services.Jobs.Updates
{
    public class HttpsCertificateUpdateJob : BaseUpdateJob
    {
        private readonly HttpsCertificateUpdate _httpsCertificateUpdate;
        private const int NB_OF_RETRY = 3;

        public override Update Update { get { return _httpsCertificateUpdate; } }
        public override ILogger Logger { get; set; }

        public HttpsCertificateUpdateJob(IServiceScope scope, HttpsCertificateUpdate httpsCertificateUpdate)
        {
            Logger = scope.ServiceProvider.GetService<ILogger<HttpsCertificateUpdateJob>>();
            _httpsCertificateUpdate = httpsCertificateUpdate;
        }

        /// <summary>
        /// Records the first failing reason and returns false; the order is support, then IP
        /// conflict, then SNMP reachability, which decides the stored message when several apply.
        /// </summary>
        public override bool CheckUpdatePossibility(UpdateRequest updateRequest)
        {
            if (!updateRequest.ProductIsSupported)
            {
                SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, $"{updateRequest.ProductDescription} is not supported");
                return false;
            }
            if (updateRequest.ProductHasIPConflict)
            {
                SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, $"{updateRequest.ProductDescription} has an ip address conflict");
                return false;
            }
            if (!updateRequest.ProductIsSnmpReachable)
            {
                SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, $"{updateRequest.ProductDescription} is unreachable via SNMP");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Not wrapped in Task.Run; the only awaited step is the file copy, so the SNMP calls run
        /// on whichever thread resumes after it.
        /// </summary>
        public override async Task ExecuteAsync(OperationalSetting operationalSetting, UpdateRequest updateRequest)
        {
            try
            {
                if (CheckUpdatePossibility(updateRequest))
                {
                    // A null Port becomes 0, which the range check further down treats as leaving
                    // the port unchanged.
                    SnmpHttpsCertificateUpdateRequest snmpHttpsCertificateUpdateRequest = new SnmpHttpsCertificateUpdateRequest
                    {
                        ProductIPAddress = updateRequest.ProductIPAddress,
                        ProductMACAddress = updateRequest.ProductMACAddress,
                        ProductRange = updateRequest.ProductRange,
                        DisableHttpServer = _httpsCertificateUpdate.DisableHttpServer,
                        Port = _httpsCertificateUpdate.Port ?? 0
                    };

                    // The engine is built from the operational settings and firmware extension,
                    // and the handler is chosen by product range; both serve every SNMP step
                    // below.
                    SnmpEngine snmpEngine = SnmpRequestFactory.BuildSnmpEngine(operationalSetting, updateRequest.ProductFirmwareExtension);
                    SnmpRequestHandler snmpRequestHandler = SnmpRequestFactory.CreateSnmpRequestHandler(updateRequest.ProductRange);
                    using (var stream = File.OpenRead(_httpsCertificateUpdate.DataPath))
                    {
                        // SetCertificate takes a byte array, so the file is first copied fully
                        // into memory and ToArray hands over its contents.
                        MemoryStream ms = new MemoryStream();
                        await stream.CopyToAsync(ms);

                        bool isCertificateUploaded = snmpRequestHandler.SetCertificate(Logger, snmpEngine, snmpHttpsCertificateUpdateRequest, ms.ToArray());

                        if (isCertificateUploaded)
                        {
                            // HTTP is switched on exactly when DisableHttpServer is false, while
                            // HTTPS is always switched on.
                            snmpRequestHandler.SetHttpServeur(Logger, snmpEngine, snmpHttpsCertificateUpdateRequest.ProductIPAddress, !_httpsCertificateUpdate.DisableHttpServer);
                            snmpRequestHandler.SetHttpsServeur(Logger, snmpEngine, snmpHttpsCertificateUpdateRequest.ProductIPAddress, true);

                            // Only ports 1 to 65535 are applied: 443 is set, while 0 (no port
                            // given) or 70000 are skipped with no error.
                            if (snmpHttpsCertificateUpdateRequest.Port > 0 && snmpHttpsCertificateUpdateRequest.Port < 65536)
                            {
                                snmpRequestHandler.SetHttpsPort(Logger, snmpEngine, snmpHttpsCertificateUpdateRequest.ProductIPAddress, snmpHttpsCertificateUpdateRequest.Port);
                            }

                            // ApplyConfig runs only after a successful save; a failed save records
                            // a retry-or-broken state instead.
                            bool isConfigSaved = snmpEngine.SaveConfig(snmpHttpsCertificateUpdateRequest.ProductIPAddress, snmpHttpsCertificateUpdateRequest.ProductRange);
                            if (isConfigSaved)
                            {
                                snmpEngine.ApplyConfig(snmpHttpsCertificateUpdateRequest.ProductIPAddress, snmpHttpsCertificateUpdateRequest.ProductRange);

                                SetUpdateState(EUpdateStatus.DONE, "Update HTTPS Certificate successfully done.");
                            }
                            else
                            {
                                SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, $"HTTPS certificate save error");
                            }
                        }
                        else
                        {
                            SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, $"HTTPS certificate transfer error");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches file errors, such as a DataPath that cannot be opened, as well as SNMP
                // exceptions, and records them under the same retry rule.
                SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, $"Update HTTPS Certificate Error : {ex.Message}");
            }
        }

        public override DateTime GetNextRetry()
        {
            //Random delay of 1 to 5 min
            Random rand = new Random();
            // The upper bound is exclusive, so the delay is 1 to 4 whole minutes.
            return DateTime.UtcNow.AddMinutes(rand.Next(1, 5));
        }

        public override void Done(string statusDetails)
        {
            // Stamps the execution time in UTC and keeps statusDetails as the log message.
            Update.ExecutionDateTime_Utc = DateTime.UtcNow;
            UpdateLogMessage = statusDetails;
        }
    }
}
