/*
 * Holds a single settable flag recording whether a connection is currently up.
 */
namespace Allanor.WaveManager.Data.Operational.Mqtt
{
    public class MqttConnectionState
    {
        public bool IsConnected { get; set; }
    }
}
