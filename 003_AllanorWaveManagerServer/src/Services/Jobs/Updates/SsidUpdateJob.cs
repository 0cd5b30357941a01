using Allanor.WaveManager.Server.Jobs.Tools.Mapper;
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Update;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Jobs.Updates
{
    public class SsidUpdateJob : BaseUpdateJob
    {
        private readonly SsidUpdate _ssidUpdate;
        private const int NB_OF_RETRY = 3;

        public override Update Update { get { return _ssidUpdate; } }
        public override ILogger Logger { get; set; }

        public SsidUpdateJob(IServiceScope scope, SsidUpdate ssidUpdate)
        {
            Logger = scope.ServiceProvider.GetService<ILogger<SsidUpdateJob>>();
            _ssidUpdate = ssidUpdate;
        }

        /// <summary>
        /// Returns false after recording the first failing reason, checked in the order support, IP
        /// conflict, SNMP reachability.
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
            if(!updateRequest.ProductIsSnmpReachable)
            {
                SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, $"{updateRequest.ProductDescription} is unreachable via SNMP");
                return false;
            }
            return true;
        }

        public override async Task ExecuteAsync(OperationalSetting operationalSetting, UpdateRequest updateRequest)
        {
            await Task.Run(() =>
            {
                try
                {  
                    if (CheckUpdatePossibility(updateRequest))
                    {
                        // A null SecurityKeyMode is sent as 0, and the key fields are passed along
                        // even when CanModifySecurityKey is false.
                        SnmpSsidUpdateRequest request = new SnmpSsidUpdateRequest
                        {
                            ProductId = updateRequest.ProductId,
                            ProductMACAddress = updateRequest.ProductMACAddress,
                            ProductIPAddress = updateRequest.ProductIPAddress,
                            ProductRange = updateRequest.ProductRange,
                            OldSsid = _ssidUpdate.OldSsid,
                            NewSsid = _ssidUpdate.NewSsid,
                            CanModifySecurityKey = _ssidUpdate.CanModifySecurityKey,
                            SecurityKey = _ssidUpdate.SecurityKey,
                            SecurityKeyMode = _ssidUpdate.SecurityKeyMode ?? 0
                        };

                        SnmpEngine snmpEngine = SnmpRequestFactory.BuildSnmpEngine(operationalSetting, updateRequest.ProductFirmwareExtension);
                        SnmpRequestHandler snmpRequestHandler = SnmpRequestFactory.CreateSnmpRequestHandler(updateRequest.ProductRange);
                        // The handler returns a count of changes; a count of 0 skips both save and
                        // apply.
                        int tmpNumOfChanges = snmpRequestHandler.SetSsid(Logger, snmpEngine, request);
                        if (tmpNumOfChanges > 0)
                        {
                            snmpEngine.SaveConfig(request.ProductIPAddress, request.ProductRange);
                            snmpEngine.ApplyConfig(request.ProductIPAddress, request.ProductRange);
                        }
                        // Reached with any count: "0 updated ssids from A to B." is still DONE, so
                        // that outcome is not retried.
                        SetUpdateState(EUpdateStatus.DONE, $"{tmpNumOfChanges} updated ssids from {request.OldSsid} to {request.NewSsid}.");
                    }
                } catch (Exception ex)
                {
                    SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, $"Update SSID Error : {ex.Message}");
                }
            });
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
