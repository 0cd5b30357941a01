/*
 * Holds a single flag reporting whether the MQTT connection is established.
 */
namespace Allanor.WaveManager.Shared.DTO.Settings
{
    public class MqttConnectionStateDTO
    {
        #region Properties

        public bool IsConnected { get; set; }

        #endregion
    }
}
