/*
 * Firmware update payload with the URL as its only property.
 */
namespace Allanor.WaveManager.MqttData.Updates
{
    public class FirmwareUpdateRequestData
    {
        #region Properties

        public string? URL { get; set; }
        #endregion
    }
}
