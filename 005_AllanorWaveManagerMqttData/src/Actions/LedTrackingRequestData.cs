/*
 * Sets LED tracking to the given state, with a Delay_M value.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Actions
{
    public class LedTrackingRequestData : IActionRequestData
    {
        public EState   State { get; set; }
        public int      Delay_M { get; set; }
    }
}
