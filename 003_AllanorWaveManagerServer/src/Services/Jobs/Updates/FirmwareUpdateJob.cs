using Allanor.WaveManager.Server.Jobs.Tools;
using Allanor.WaveManager.Server.Jobs.Tools.Mapper;
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Tftp;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Update;
using Allanor.WaveManager.Shared.Enums;
using static Allanor.WaveManager.Server.Services.Jobs.Tools.Tftp.TFTPSession;

namespace Allanor.WaveManager.Server.Services.Jobs.Updates
{
    public class FirmwareUpdateJob : BaseUpdateJob
    {
        private readonly FirmwareUpdate _firmwareUpdate;
        private const int NB_OF_RETRY = 3;
        /// <summary>
        /// TFTP error code that marks the file itself as incompatible; it sends the update to
        /// BROKEN whatever the attempt count.
        /// </summary>
        private const int BAD_FIRMWARE_FILE_ERROR_CODE = 5;

        public override Update Update { get { return _firmwareUpdate; } }
        public override ILogger Logger { get; set; }

        public FirmwareUpdateJob(IServiceScope scope, FirmwareUpdate firmwareUpdate)
        {
            Logger = scope.ServiceProvider.GetService<ILogger<FirmwareUpdateJob>>();
            _firmwareUpdate = firmwareUpdate;
        }

        public override bool CheckUpdatePossibility(UpdateRequest updateRequest)
        {
            // Returns false after recording the reason, so callers only need the boolean; both
            // checks use the same retry-or-broken rule.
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
            return true;
        }

        public override async Task ExecuteAsync(OperationalSetting operationalSetting, UpdateRequest updateRequest)
        {
            // The whole body runs through Task.Run, so the Transfer call does not run on the
            // caller's thread; the returned task completes once the body and its catch handlers
            // finish.
            await Task.Run(() =>
            {
                try
                {
                    TFTPSession tftpSession = new TFTPSession();
                    string tmpErrorMessage = "";
                    // Product code 0 marks a product in emergency upgrade mode, and that flag is
                    // forwarded in the TFTP request.
                    bool isProductInEmergency = updateRequest.ProductCode == 0;

                    if (CheckUpdatePossibility(updateRequest))
                    {
                        try
                        {
                            // Handlers are attached before Transfer starts so that a failure,
                            // cancellation or completion raised during the transfer is recorded.
                            tftpSession.TransferFailed += new TransferFailedHandler(
                                delegate (short ErrorCode, string ErrorMessage)
                                {
                                    EUpdateStatus status;
                                    if (ErrorCode == BAD_FIRMWARE_FILE_ERROR_CODE)
                                    {
                                        status = EUpdateStatus.BROKEN;
                                        // Only the message is replaced; the code is still appended
                                        // below, giving "Incompatible firmware file (5)".
                                        ErrorMessage = "Incompatible firmware file";
                                    }
                                    else
                                    {
                                        status = Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN;
                                    }
                                    SetUpdateState(status, $"{ErrorMessage} ({ErrorCode})");
                                });
                            tftpSession.TransferCanceled += new TransferCanceledHandler(
                                delegate ()
                                {
                                    SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, "Upgrade Cancelled");
                                });
                            tftpSession.TransferFinished += new TransferFinishedHandler(
                                delegate ()
                                {
                                    SetUpdateState(EUpdateStatus.DONE, "Upgrade firmware successfully done.");
                                });
                            TftpFirmwareUpdateRequest tftpFirmwareUpdateRequest = new TftpFirmwareUpdateRequest
                            {
                                ProductIPAddress = updateRequest.ProductIPAddress,
                                DataPath = _firmwareUpdate.DataPath,
                                Password = _firmwareUpdate.Password,
                                IsProductInEmergencyUpgrade = isProductInEmergency
                            };

                            // Errors reported outside the events come back through the ref string;
                            // an empty string means none were reported this way.
                            tftpSession.Transfer(tftpFirmwareUpdateRequest, ref tmpErrorMessage);
                            if (!string.IsNullOrEmpty(tmpErrorMessage))
                            {
                                SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, tmpErrorMessage);
                            }
                        }
                        catch (Exception ex)
                        {
                            SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Covers failures before the inner try, such as creating the session, and its
                    // prefix tells them apart from transfer errors.
                    SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, $"Update Firmware Error : {ex.Message}");
                }
            });
        }

        public override DateTime GetNextRetry()
        {
            //Random delay of 5 to 50 min
            Random rand = new Random();
            // Random.Next excludes its upper bound, so the delay is a whole number of minutes from
            // 5 to 49.
            return DateTime.UtcNow.AddMinutes(rand.Next(5, 50));
        }

        public override void Done(string statusDetails)
        {
            // Stamps the execution time in UTC and keeps statusDetails as this update's log
            // message.
            Update.ExecutionDateTime_Utc = DateTime.UtcNow;
            UpdateLogMessage = statusDetails;
        }
    }
}
