// Device stand-in: the firmware update, checked as the firmware header is read and matched in Shared's FirmwareTools.
using Allanor.WaveManager.MqttData.Updates;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Tools;
using MQTTnet;

namespace DeviceStandIn
{
    public partial class MqttLink
    {
        /// <summary>
        /// Downloads the image from the update's link; an image whose header is valid and fits the device's hardware id and
        /// firmware id is answered Done, then the device restarts (drops the broker, RunAsync reconnects) with the image's
        /// version. Otherwise Failed with the reason.
        /// </summary>
        private async Task<UpdateResponse> UpdateFirmwareAsync(int id, FirmwareUpdateRequestData firmware)
        {
            var response = new UpdateResponse { Id = id, State = ECommanState.Failed };
            try
            {
                using var http = new HttpClient();
                var header = FirmwareTools.ExtractFirmwareImageHeader(await http.GetByteArrayAsync(firmware.URL));
                if (header == null)
                    response.ErrorMessage = "Bad firmware header";
                else if (!FirmwareTools.IsFirmwareCompatible(header.HardId, header.HardIdMask, header.FirmwareId, S.HardwareId, S.FirmwareId))
                    response.ErrorMessage = $"Firmware {header.FirmwareId} (hardware id {header.HardId:X2}, mask {header.HardIdMask:X2}) is not compatible with this device (hardware id {S.HardwareId:X2}, firmware id {S.FirmwareId})";
                else
                {
                    response.State = ECommanState.Success;
                    _ = Task.Delay(1000).ContinueWith(_ =>
                    {
                        S.FirmwareVersion = header.FirmwareVersion ?? S.FirmwareVersion;
                        return _client.DisconnectAsync();
                    });
                }
            }
            catch (Exception ex)
            {
                response.ErrorMessage = ex.Message;
            }
            return response;
        }
    }
}
