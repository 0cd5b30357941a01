/*
 * Parameters for a bandwidth test: mode, protocol, server address and timing values.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Actions
{
    public class BandwidthTestRequestData : IActionRequestData
    {
        public EBandwidthTestMode       Mode { get; set; }
        public EBandwidthTestProtocol   Protocol { get; set; }
        public string?                  ServerIPAddress { get; set; }
        /// <summary>
        /// Rate_MBS is the only nullable number here, so it can be left unset. Delay_S and
        /// Display_S always hold a value and default to 0.
        /// </summary>
        public int?                     Rate_MBS { get; set; }
        public int                      Delay_S { get; set; }
        public int                      Display_S { get; set; }
    }
}
